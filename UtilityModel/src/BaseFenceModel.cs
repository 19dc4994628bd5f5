namespace Utility.Model
{
    /// <summary>
    /// Common base of the fence models.
    /// </summary>
    public class BaseFenceModel
    {
    }
}
