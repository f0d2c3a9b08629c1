/*
 * Enum of four building themes, where Gold is the zero default.
 */
namespace BelriNex.Model.User
{
    public enum BuildingTheme
    {
        Gold,
        Steam,
        Army,
        Others,
    }
}
