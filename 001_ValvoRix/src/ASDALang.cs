namespace ValvoRix
{
    public enum ASDALang
    {
        EN,   //EUR
        CHT,
        /// <summary>
        /// Values 3 to 6 are skipped; JA is pinned to 7 and must stay that value.
        /// </summary>
        CHS,      //CHN
        JA = 7,       //JP 
    }
} //namespace ValvoRix
