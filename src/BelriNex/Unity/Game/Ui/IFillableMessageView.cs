/*
 * Lets a view fill itself from an optional message and a string.
 */
using Model.Messages;

namespace BelriNex.Unity.Game.Ui
{
    public interface IFillableMessageView
    {
        void Fill(Message? message, string param);
    }
}
