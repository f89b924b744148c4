/// <summary>
/// The sections Profilehelper times; each value's number indexes its stopwatch, nesting depth and
/// span count.
/// </summary>
public enum ProfileTypes
{
    Update,
    Draw,
    Total,
    ChunkedMapBoxDrawChoose,
    CompileRender,
    Compile
}
