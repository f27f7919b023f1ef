// Stand-in for the namespace Enterprise.Common.Melnotec of the maker's general utility library.
namespace Enterprise.Common.Melnotec
{
    /// <summary>What a message handler tells the pipeline to do next.</summary>
    public enum MelnotecResult
    {
        NoFurtherProcessing
    }
}
