namespace brideDex
{
    /// <summary>
    /// Prerequisites of the signing component; SignVerify keeps one and calls no member of it.
    /// </summary>
    public class PreRequisites
    {
    }
}
