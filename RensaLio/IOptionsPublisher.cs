namespace RensaLio
{
    /// <summary>
    /// UCI Protocol likes to talk to everyone... Apparently calling a function in a subclass makes it difficult.
    /// Anyway, routing the options here
    /// </summary> 
    public interface IOptionsPublisher
    {
        /// <summary>
        /// Subscribers get the IOptionsSubscriber callbacks; the getters return current values to
        /// code that doesn't subscribe.
        /// </summary>
        void AddSubscriber(IOptionsSubscriber subscriber);
        void RemoveSubscriber(IOptionsSubscriber subscriber);

        //  Ready to hand out options to anyone inside
        int GetHashSize();
        int GetPawnHashSize();
        bool GetPonder();
        bool GetGatherStatistics();
    }
}
