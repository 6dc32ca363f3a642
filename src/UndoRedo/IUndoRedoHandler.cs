/*
 * Undo and redo contracts: a change-type enum, and a handler that undoes or redoes a ChangeInfo,
 * finally releases pages or items, and refreshes its state.
 */
using TouchDesigner.Models;

namespace TouchDesigner.UndoRedo
{
    public enum UndoRedoChangeType
    {
        NoChange,
        Add,
        Delete,
        Change,
    };

    interface IUndoRedoHandler
    {
        bool UndoLastAction(ChangeInfo info);
        bool RedoLastAction(ChangeInfo info);

        bool FinalReleasePage(PageContainer page);
        bool FinalReleaseTouchItem(TouchPageItem item);
        void UpdateUndoRedoState();
    }
}
