/// <summary>
/// What a path search does with a cell whose TID it has looked at (TIDProcess): go on as usual
/// (tid_do_nothing), carry on past the cell (tid_continue), or stop there, the target found (tid_found).
/// </summary>
public enum TidProcessResults
{
    tid_do_nothing,
    tid_continue,
    tid_found
}
