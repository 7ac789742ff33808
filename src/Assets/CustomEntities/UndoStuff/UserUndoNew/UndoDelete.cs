namespace UserUndo
{
    public enum FieldType
    {
        Node,
        Link
    }

    // a deleted node or link as the undo list keeps it: what it is, and the configuration to reinstate it from
    public interface UndoDelete
    {
        FieldType fieldType { get; }
        object data { get; }
    }
}
