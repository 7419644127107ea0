/*
 * Keeps an undo and redo history of operations with a cursor at the last applied one, or -1 when
 * none is. Undo reverts the operation at the cursor and steps back, Redo steps forward and
 * reapplies, and adding an operation first discards everything after the cursor.
 */
using System;
using System.Collections.Generic;

namespace CanvasSystem
{
    public class ModifyList
    {
        public ModifyList()
        {
            _modifyList = new List<ModifyOperation>();
            _index = -1;
        }
        public bool CanUndo
        {
            get
            {
                if (_modifyList.Count > 0 && _index >= 0)
                {
                    return true;
                }
                return false;
            }
        }
        public bool CanRedo
        {
            get
            {
                if (_modifyList.Count > 0 && _index < _modifyList.Count - 1)
                {
                    return true;
                }
                return false;
            }
        }
        public int UndoCount
        {
            get
            {
                if (CanUndo) return _index + 1;
                return 0;
            }
        }
        public int RedoCount
        {
            get
            {
                // With the cursor at -1 and three operations, three steps can be redone.
                return _modifyList.Count - _index - 1;
            }
        }
        public void Redo()
        {
            if (CanRedo == false) return;
            _index++;
            _modifyList[_index].Redo();
        }
        public void Undo()
        {
            if (CanUndo == false) return;
            _modifyList[_index].Undo();
            _index--;
        }
        public void AddOperation(ModifyOperation op)
        {
            // Invalid operations are ignored, while re-adding one already in the list throws, even
            // if it was undone.
            if (op.Valid == false) return;
            if (_modifyList.Contains(op) == true)
            {
                throw new Exception("Can not add the a operation more than one time.");
            }
            // With five operations and the cursor at 2, RemoveRange(3, 2) drops the two undone
            // ones, so the new operation lands at index 3 and the cursor follows it.
            if (_modifyList.Count - 1 > _index)
            {
                _modifyList.RemoveRange(_index + 1, _modifyList.Count - 1 - _index);
            }
            _modifyList.Add(op);
            _index++;
        }
        public void Clear()
        {
            _modifyList.Clear();
            _index = -1;
        }
        private List<ModifyOperation> _modifyList;
        private int _index;
    }

}
