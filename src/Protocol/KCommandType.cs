namespace Pdfcore.Src.Protocol
{
    /// <summary>
    /// The task's "cmd".
    /// </summary>
    enum KCommandType
    {
        none,
        word_to_image,
    }
}
