/*
 * Enumerates user edit actions: moves, creation, deletion, selection changes, clearing.
 */
using UnityEngine;


namespace UserUndo
{
    public enum UndoTypes
    {
        MoveSingle,
        MoveGroup,
        Create,
        Delete,
        Select,
        Deselect,
        MarqueeSelect,
        ClearAll
    }
}
