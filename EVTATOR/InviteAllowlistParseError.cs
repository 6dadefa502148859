namespace EVTATOR
{
    /// <summary>
    /// Why an invite allowlist was refused; None when it parsed.
    /// </summary>
    public enum InviteAllowlistParseError
    {
        None,
        EmptyInput,
        InvalidLimits,
        FileTooLarge,
        InvalidUtf8,
        MalformedJson,
        DuplicateField,
        UnknownField,
        MissingField,
        UnsupportedSchemaVersion,
        InvalidGeneration,
        TooManyEntries,
        InvalidToken,
        DuplicateToken,
        GenerationNotIncreased
    }
}
