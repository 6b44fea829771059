namespace dev_datatree.Nodes
{
    // One item of the selection: an .eml file ("file") or a folder of them ("dir").
    public class Node
    {
        public string FullPath;
        public string Type;
        public string Tag;
        public int MSGCount;
    }
}
