using MesaUtilities;

namespace Domain
{
    /// <summary>
    /// The add-in's link to the server. The add-in sets Instance at start with its request
    /// manager; the panes ask through it.
    /// </summary>
    public class WordRequestManager
    {
        private readonly ICBRequestManager _server;

        public static WordRequestManager Instance { get; set; }

        public WordRequestManager(ICBRequestManager server)
        {
            _server = server;
        }

        /// <summary>
        /// Objects of the type whose name holds the query ("*" for all); maxResults -1 means no
        /// limit.
        /// </summary>
        public ListItem[] GetSuggestions(int objectType, string query, int maxResults, int startIndex)
        {
            return _server.GetSuggestions(objectType, query, maxResults, startIndex);
        }
    }
}
