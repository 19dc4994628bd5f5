/*
 * Plain data holder for update metadata: identifier, revision, status, type, text fields, article
 * and category identifiers, publish date and classification, with no behavior or validation.
 */
using System.Collections.Generic;

namespace Utility.Model
{
    public class MetadataInfoModel
    {
        #region Properties

        public string UpdateGuid { get; set; }
        public int RevisionNumber { get; set; }
        public string UpdateStatus { get; set; }
        public string UpdateType { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }
        public string MoreInfoUrl { get; set; }
        public string KbArticleId { get; set; }
        /// <summary>
        /// Can hold several category identifiers and stays null until assigned.
        /// </summary>
        public List<string> CategoryGuid { get; set; }
        public string PublishedDate { get; set; }
        public string ClassificationGUID { get; set; }

        #endregion
    }
}
