namespace AllaRia
{
    /// <summary>
    /// The editor of ASM source (*.fsasm): the source editor with the robot's instruction words.
    /// </summary>
    internal class FSASMSourceEditor : FSCSourceEditor
    {
        public FSASMSourceEditor()
        {
            this.SetSyntax(@"..\Config\SyntaxASM.XML");
        }
    }
}
