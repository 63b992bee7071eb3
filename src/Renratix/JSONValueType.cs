namespace Renratix {
    /// <summary>
    /// Which property of a JSONValue holds its value.
    /// </summary>
    public enum JSONValueType {
        String,
        Number,
        Object,
        Array,
        Boolean,
        Null
    }
}
