namespace mitevex.sdk
{
    /// <summary>
    /// The SDK's shared instance, as SDKFactory hands it out.
    /// </summary>
    public interface IHomeInterface
    {
    }
}
