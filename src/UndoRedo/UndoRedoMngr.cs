using System;
using System.Collections.Generic;
using System.Linq;
using TouchDesigner.Models;

namespace TouchDesigner.UndoRedo
{
    /// <summary>
    /// Undo-/Redo-Manager for Touch UI Designer.
    /// Handles single undo-/redo-operations only. 
    /// Doesn't handle reactivation of undo/redo operations after closing and reopening files.
    /// </summary>
    internal class UndoRedoMngr
    {
        /// <summary>
        /// Null is allowed here; undo and redo then write an error line and do nothing, and release
        /// calls skip the final-release step.
        /// </summary>
        private IUndoRedoHandler _handler;

        /// <summary>
        /// Both lists act as stacks: the newest entry is at the end (AddLast/Last) and the oldest
        /// at the front (First/RemoveFirst).
        /// </summary>
        private LinkedList<ChangeInfo> _undoList;
        private LinkedList<ChangeInfo> _redoList;

        /// <summary>
        /// Upper bound for the undo list; each registration past it drops the oldest entry, so the
        /// list holds at most 50 entries after a register call.
        /// </summary>
        private const int MaxUndoStackDepth = 50;

        /// <summary>
        /// The handler that will handle the undo-/redo-operations.
        /// </summary>
        internal IUndoRedoHandler Handler
        {
            get { return _handler; }
            set { _handler = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        internal UndoRedoMngr(IUndoRedoHandler handler)
        {
            Handler = handler;

            _undoList = new LinkedList<ChangeInfo>();
            _redoList = new LinkedList<ChangeInfo>();
        }
        
        /// <summary>
        /// Query wether a undo operation is possible at all.
        /// </summary>
        /// <returns>True if undo operation is possible at all.</returns>
        public bool IsUndoEnabled()
        {
            if (_undoList != null && _undoList.Count > 0)
                return true;
            
            return false;
        }

        /// <summary>
        /// Query wether a redo operation is possible at all.
        /// </summary>
        /// <returns>True if a redo operation is possible at all.</returns>
        public bool IsRedoEnabled()
        {
            if (_redoList != null && _redoList.Count > 0)
                return true;

            return false;
        }
        
        /// <summary>
        /// Undo the last operation, i.e. restore the state before the last change was made. 
        /// </summary>
        internal void UndoLastAction()
        {
            // The entry is only read here; it leaves the undo list after the handler reports
            // success, so a failed undo keeps it for another try.
            ChangeInfo info = null;

            // get the last item that has been changed:
            info = GetLastUndoInfo();

            // Check if a handler is registered
            if (Handler == null)
            {
                Console.Error.WriteLine("No undo handler registerd, operation can't be performed.");
                return;
            }

            // Null when the undo list is empty, so undo on an empty stack does nothing.
            if (info != null)
            {
                // call the handler, who must undo the change. 
                if (Handler.UndoLastAction(info))
                {
                    // if everything is ok, ...
                    //      1) remove last info from the undo list
                    //      2) add last info to the redo list
                    MoveLastChangeInfoToRedoStack();
                }
            }
        }

        /// <summary>
        /// Redo the last operation, i.e. restore the state after the last change was made. 
        /// </summary>
        internal void RedoLastAction()
        {
            // As with undo, the entry stays on the redo list unless the handler returns true.
            ChangeInfo info = null;

            // get the last item that has been changed:
            info = GetLastRedoInfo();

            // Check if a handler is registered
            if (Handler == null)
            {
                Console.Error.WriteLine("No undo handler registerd, operation can't be performed.");
                return;
            }

            if (info != null)
            {
                // call the handler, who must do the redo...
                if (Handler.RedoLastAction(info))
                {   
                    // if everything is ok, ...
                    //      1) remove last info from the redo list
                    //      2) add last info to the undo list
                    MoveLastChangeInfoToUndoStack();
                }
            }
        }

        /// <summary>
        /// Add an undoable object to the undo list.
        /// </summary>
        /// <param name="undoObject">The object to store in the undo list. Can be either a page or a touch item.</param>
        /// <param name="changeTypeEnum">The action that has happened with the object.</param>
        internal void AddUndoObject(object undoObject, UndoRedoChangeType changeTypeEnum)
        {
            // Int32.MaxValue stands for "no root parent given"; it is passed on only for touch
            // items, as page entries take no root parent.
            int rootParent = Int32.MaxValue;    // this is the default value

            AddUndoObject(undoObject, rootParent, changeTypeEnum);
        }

        /// <summary>
        ///  Add an undoable object to the undo list.
        /// </summary>
        /// <param name="undoObject">The object to store in the undo list. Can be either a page or a touch item.</param>
        /// <param name="rootParentId">Number of the root parent</param>
        /// <param name="changeTypeEnum">The action that has happened with the object.</param>
        internal void AddUndoObject(object undoObject, int rootParentId, UndoRedoChangeType changeTypeEnum)
        {
            // Any new change discards all redo history first, so redo can only replay changes made
            // after the last fresh edit.
            PageContainer pageItem = null;
            TouchPageItem touchItem = null;
            int rootParent = rootParentId;
            ChangeInfo info = null;

            // before an undo/redo-operation is stored, the redo stack must be released (if still contains items)
            ReleaseRedoStack();

            // Pages are tested before touch items; an object of neither type leaves info null and
            // RegisterUndoInfo ignores it. A null undoObject throws here on GetType.
            if (typeof(PageContainer).IsAssignableFrom(undoObject.GetType()))
            {
                pageItem = undoObject as PageContainer;

            }
            else if (typeof (TouchPageItem).IsAssignableFrom(undoObject.GetType()))
            {
                touchItem = undoObject as TouchPageItem;
            }

            if (pageItem != null)
            {
                info = new ChangeInfo(pageItem, changeTypeEnum);
            }
            else if (touchItem != null)
            {
                info = new ChangeInfo(touchItem, rootParent, changeTypeEnum);
            }

            RegisterUndoInfo(info);
        }

        /// <summary>
        /// Adds an item to the end of the undo list.
        /// </summary>
        /// <param name="info">The change information</param>
        private void RegisterUndoInfo(ChangeInfo info)
        {
            // Only Add and Delete entries are kept; a Change entry throws ArgumentException, so
            // callers must not pass property edits.
            if (info == null)
                return;

            // only undo/redo-operations of inserts/deletes must be taken into account
            if (info.ChangeType == UndoRedoChangeType.Change)
                throw new ArgumentException("");

            // add info...
            _undoList.AddLast(info);

            // Call handler
            if (Handler != null)
                Handler.UpdateUndoRedoState();

            // check if max. stack depth has been reached...
            if (_undoList.Count > UndoRedoMngr.MaxUndoStackDepth)
            {
                // Only the one oldest entry is dropped per call; since the count is checked after
                // each single add, it never grows past the limit by more than one.
                ReleaseOldestUndoInfo();
            }
        }

        /// <summary>
        /// Adds an item to the end of the redo list.
        /// </summary>
        /// <param name="info">The change information</param>
        private void RegisterRedoInfo(ChangeInfo info)
        {
            // This writes to the undo list, not the redo list, and nothing shown calls it; the
            // redo list is filled only by MoveLastChangeInfoToRedoStack.
            if (info == null)
                return;

            // only undo/redo-operations of inserts/deletes must be taken into account
            if (info.ChangeType == UndoRedoChangeType.Change)
                throw new ArgumentException("");

            // add info...
            _undoList.AddLast(info);

            // Call handler
            if (Handler != null)
                Handler.UpdateUndoRedoState();

            // check if max. stack depth has been reached...
            if (_undoList.Count > UndoRedoMngr.MaxUndoStackDepth)
            {
                ReleaseOldestUndoInfo();
            }
        }

        /// <summary>
        /// Gets the last item on the undo stack.
        /// </summary>
        /// <returns></returns>
        private ChangeInfo GetLastUndoInfo()
        {
            // Get the last item that has been changed:
            ChangeInfo info = null;

            if (_undoList.Count > 0)
            {
                info = _undoList.Last();
            }

            return info;
        }
        
        /// <summary>
        /// Gets the last item on the redo stack.
        /// </summary>
        /// <returns></returns>
        private ChangeInfo GetLastRedoInfo()
        {
            // Get the last item that has been changed:
            ChangeInfo info = null;

            if (_redoList.Count > 0)
            {
                info = _redoList.Last();
            }

            return info;
        }

        /// <summary>
        /// Moves the last used info item from the undo stack to the redo stack.
        /// </summary>
        private void MoveLastChangeInfoToRedoStack()
        {
            ChangeInfo info;

            // get the last item that has been changed:
            info = _undoList.Last();

            if (info != null)
            {
                // last item was used and can be removed from undo-list
                _undoList.RemoveLast();

                // add the last used item to redo-list
                _redoList.AddLast(info);

                // call handler
                if (Handler != null)
                    Handler.UpdateUndoRedoState();
            }
        }

        /// <summary>
        /// Moves the last used info item from the redo stack to the undo stack.
        /// </summary>
        private void MoveLastChangeInfoToUndoStack()
        {
            ChangeInfo info;

            // get the last item that has been changed:
            info = _redoList.Last();

            if (info != null)
            {
                // last item was used and can be removed from redo-list...
                _redoList.RemoveLast();

                // add the last used item to undo-list...
                _undoList.AddLast(info);

                // call handler
                if (Handler != null)
                    Handler.UpdateUndoRedoState();
            }
        }

        /// <summary>
        /// Releases the oldest info object from the undo stack if it is represented by an instance reference that wasn't released yet.
        /// </summary>
        private void ReleaseOldestUndoInfo()
        {
            // First() throws on an empty list; the only caller runs this when the count is above
            // the limit.
            ChangeInfo info = _undoList.First();

            // Only a Delete entry holds a removed object that nothing else references, so only it
            // is final-released. Entries of any other type are removed without a final release.
            if (info != null)
            {
                if (Handler != null && info.ChangeType == UndoRedoChangeType.Delete)
                {
                    if (info.IsPageInstanceChange())
                    {
                        // The handler is told before the entry is cleared, while info.Page and
                        // info.Item are still set.
                        Handler.FinalReleasePage(info.Page);
                    }
                    else if (info.IsItemInstanceChange())
                    {
                        Handler.FinalReleaseTouchItem(info.Item);
                    }
                }

                // remove the first node from the undo-list 
                _undoList.RemoveFirst();

                // clear the instance reference from the info object..
                info.Clear();
                info = null;
            }
        }


        /// <summary>
        /// Releases the oldest info object from the redo stack if it is represented by an instance reference that wasn't released yet.
        /// </summary>
        private void ReleaseOldestRedoInfo()
        {
            ChangeInfo info = _redoList.First();

            // On the redo stack it is an undone Add whose object is no longer on a page, so Add
            // entries get the final release here.
            if (info != null && info.ChangeType == UndoRedoChangeType.Add)
            {
                if (Handler != null)
                {
                    if (info.IsPageInstanceChange())
                    {
                        Handler.FinalReleasePage(info.Page);
                    }
                    else if (info.IsItemInstanceChange())
                    {
                        Handler.FinalReleaseTouchItem(info.Item);
                    }
                }

                // remove the first node from the redo-list 
                _redoList.RemoveFirst();

                // clear the instance reference from the info object..
                info.Clear();
                info = null;
            }
        }
        
        /// <summary>
        /// Releases any instance reference on the undo stack that wasn't released yet.
        /// </summary>
        private void ReleaseUndoStack()
        {
            // Empties the whole undo list and final-releases the objects of Delete entries. If an
            // entry were null it would not be removed and the loop would not end.
            while (_undoList.Count > 0)
            {
                ChangeInfo info;

                info = _undoList.First();

                if (info != null)
                {
                    if (Handler != null && info.ChangeType == UndoRedoChangeType.Delete)
                    {
                        if (info.IsPageInstanceChange())
                        {
                            Handler.FinalReleasePage(info.Page);
                        }
                        else if (info.IsItemInstanceChange())
                        {
                            Handler.FinalReleaseTouchItem(info.Item);
                        }
                    }
                    
                    // remove the actual item from the undo-stack...
                    _undoList.RemoveFirst();

                    // clear the key reference from the info object...
                    info.Clear();
                    info = null;
                }
            }
        }

        /// <summary>
        /// Releases any instance reference on the redo stack that wasn't released yet.
        /// </summary>
        private void ReleaseRedoStack()
        {
            // Runs before every new undo entry. Undone Add entries own objects that are no longer
            // placed, so they are final-released; undone Delete entries refer to objects that are
            // back in the document and are only cleared.
            while (_redoList.Count > 0)
            {
                ChangeInfo info;

                info = _redoList.First();

                // A null entry is not removed, so this loop would not end if one were ever stored;
                // RegisterUndoInfo never stores null.
                if (info != null)
                {
                    if (Handler != null && info.ChangeType == UndoRedoChangeType.Add)
                    {
                        if (info.IsPageInstanceChange())
                        {
                            Handler.FinalReleasePage(info.Page);
                        }
                        else if (info.IsItemInstanceChange())
                        {
                            Handler.FinalReleaseTouchItem(info.Item);
                        }
                    }

                    // remove the actual item from the redo-stack...
                    _redoList.RemoveFirst();

                    // clear the key reference from the info object...
                    info.Clear();
                    info = null;
                }
            }
        }

    }
}
