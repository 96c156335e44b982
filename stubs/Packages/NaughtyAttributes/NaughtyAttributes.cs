// Stand-in for the namespace of the NaughtyAttributes inspector attributes: the game only imports it and uses none of its types.
// Its one type, empty, carries the namespace into the assembly.
namespace NaughtyAttributes
{
    public class ReadOnlyAttribute : System.Attribute { }
}
