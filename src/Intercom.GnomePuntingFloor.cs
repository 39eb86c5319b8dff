/// <summary>
/// A special floor type with no behaviour beyond that of SpecialFloor.
/// </summary>
public class GnomePuntingFloor : SpecialFloor
{
    public GnomePuntingFloor()
    {
    }
}
