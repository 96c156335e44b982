/// <summary>
/// Kind of a step in the in-game editor history, stored in the history file (as its number) so
/// HistoryActionForJSON.GetActionFrom can rebuild the right action. Unknown, the default, is an
/// entry that no action wrote.
/// </summary>
public enum HistoryActionType
{
	Unknown,
	AddProp,
	RemoveProp,
	ChangeProp,
	ChangeBlockGeometry,
	ChangeBlockType,
	SplitBlock,
	MultiAction
}
