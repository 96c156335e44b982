// Stand-in for the namespace of the QuickSave asset (CI.QuickSave): the game only imports it and uses none of its types.
// Its one type, empty, carries the namespace into the assembly.
namespace CI.QuickSave
{
    public class QuickSaveSettings { }
}
