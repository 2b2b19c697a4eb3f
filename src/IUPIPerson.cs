namespace UPIQuery
{
    /// <summary>
    /// What a person from getInfoPerson and one from searchPerson carry alike.
    /// </summary>
    public interface IUPIPerson
    {
        ulong latestAhvvn { get; set; }
        UPIQueryService.valuesStoredUnderAhvvn_Type ValuesStoredUnderAhvvn { get; set; }
        bool Accepted { get; set; }
        string RefusedReason { get; set; }
    }
}
