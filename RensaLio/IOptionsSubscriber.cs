/*
 * Declares the callbacks that option changes are pushed to, plus a FLAG enum with exact, alpha and
 * beta values.
 */
namespace RensaLio
{
    public interface IOptionsSubscriber
    {
        void OnHashSizeChanged(int new_size);
        void OnPawnHashSizeChanged(int new_size);
        void OnClearHash();
        void OnClearPawnHash();
        void OnGatherStatisticsChanged(bool new_gather_statistics);
    }

    public enum FLAG : byte
    {
        EXACT = 0,
        ALPHA,
        BETA
    }
}
