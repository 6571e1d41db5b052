// Stand-in for the SimpleJSON library's namespace, written for this port. The game imports the
// namespace (First.cs) but calls nothing in it, so only its node type is declared.
namespace SimpleJSON
{
    public class JSONNode
    {
    }
}
