// Stand-in for the namespace of ProBuilder 2's core (ProBuilder2.Common): the game only imports it and uses none of its types.
// Its one type, empty, carries the namespace into the assembly.
namespace ProBuilder2.Common
{
    public class pb_Object { }
}
