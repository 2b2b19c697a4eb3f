/*
 * Declares the criteria of a person search as settable properties: seven strings, and a date of
 * birth that stays null when it is not searched on.
 */
using System;

namespace UPIQuery
{
    /// <summary>
    /// Suchkriterien für searchPerson
    /// </summary>
    public interface IUpiSearchPersonParameter
    {
        string OfficialName { get; set; }
        string Firstnames { get; set; }
        string OriginalName { get; set; }
        string Sex { get; set; }
        string PlaceOfBirth { get; set; }
        string CountryOfBirth { get; set; }
        string Nationality { get; set; }
        DateTime? DateOfBirth { get; set; }
    }
}
