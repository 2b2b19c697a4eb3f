namespace UPIQuery
{
    /// <summary>
    /// Ergebnis von searchPerson
    /// </summary>
    public enum UPISearchPersonResponseType
    {
        NOT_FOUND,
        EXACT_ONE_PERSON,
        MORE_PERSONS,
        NO_SEARCH_CRITERIUM,
    }
}
