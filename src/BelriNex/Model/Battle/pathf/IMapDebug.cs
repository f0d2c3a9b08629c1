/*
 * Interface reading two separate int debug values for the cell at x, y.
 */
namespace BelriNex.Model.Battle.pathf
{
    public interface IMapDebug
    {
        int DebugMapValue(int x, int y);
        int DebugMapValue2(int x, int y);
    }
}
