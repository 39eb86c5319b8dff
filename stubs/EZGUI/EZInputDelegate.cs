// Stand-in for EZ GUI's delegate types: input delegates (get every pointer event of a control,
// by ref so they can mark it NO_CHANGE) and value-changed delegates (a control's value moved).
public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public delegate void EZValueChangedDelegate(IUIObject obj);
