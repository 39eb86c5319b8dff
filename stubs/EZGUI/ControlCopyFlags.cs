// Stand-in for ControlCopyFlags (EZ GUI): which parts of a control Copy takes over.
[System.Flags]
public enum ControlCopyFlags
{
	Transitions = 1,	// the look of each state (the stand-in keeps it as the texture animations)
}
