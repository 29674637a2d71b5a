/*
 * Adds no members to Emisor; it only gives the same data a distinct contract name, EmisorV2.
 */
#region USING DIRECTIVES

using System;
using System.Runtime.Serialization;

#endregion USING DIRECTIVES

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [Serializable]
    [DataContract(Name="EmisorV2")]
    public class EmisorV2 : Emisor
    {      
    }
}
