using System;
using System.Collections.Generic;
using Models;

namespace ZenreZo
{
    /// <summary>
    /// Supplies paged attachment data on demand.
    /// </summary>
    public interface IPageRetriever
    {
        /// <summary>
        /// Identify the result set being paged and give the total row count that GetPageOfData
        /// reads from.
        /// </summary>
        Guid ResultsId { get; }
        int ResultsCount { get; }
        int ObjectType { get; }

        /// <summary>
        /// Retrieves one page of attachments starting at <paramref name="startIndex"/>.
        /// </summary>
        List<Attachment> GetPageOfData(int startIndex, int pageSize);
    }
}
