namespace Renratix {
    /// <summary>
    /// Which number property of a JSONValue is exact: integer literals are read as Long (ULong above the long
    /// range), all other numbers as Double.
    /// </summary>
    public enum JSONNumberType {
        Double,
        Long,
        ULong
    }
}
