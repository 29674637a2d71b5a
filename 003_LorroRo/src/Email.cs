/*
 * Sends one HTML email over SMTP, logging in with the sender address as user name and optionally
 * attaching one file. It returns an empty string on success, or the SmtpException message when
 * sending fails.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Windows.Forms;

/* Function para envio de eMail de facturacion */
/*****************************************************/
public class Email
{
    public Email()
    { }

    public static string Send(string from, string pwd, string to, string subject, string body, string smtp, int port, bool ssl, string attachedFileName)
    {
        string ret = "";
        MailMessage msg = new MailMessage(from, to);
        msg.Subject = subject;
        msg.Body = body;
        msg.IsBodyHtml = true;

        // A null or empty name sends no attachment. Otherwise the file is opened here, before the
        // try, so a missing file throws to the caller instead of coming back as text.
        if (!String.IsNullOrEmpty(attachedFileName))
            msg.Attachments.Add(new Attachment(attachedFileName));

        SmtpClient smtpClient = new SmtpClient(smtp, port);

        NetworkCredential SMTPUserInfo = new NetworkCredential();

        SMTPUserInfo.UserName = from; //Usuario
        SMTPUserInfo.Password = pwd;  //Password
        
        smtpClient.Credentials = SMTPUserInfo;

        smtpClient.EnableSsl = ssl;

        try
        {
            // The message, attachment and client are disposed after sending, so the attached file
            // is released.
            smtpClient.Send(msg);
        }
        catch (SmtpException ex)       
        {
            ret = ex.Message;
        }
        finally
        {
            smtpClient.Dispose();
            msg.Dispose();
        }
        return ret;
    }
}
