/*
 * Wraps a list of MetadataInfoModel entries; the list starts null, so callers must assign one
 * before adding items.
 */
using System.Collections.Generic;

namespace Utility.Model
{
    public class UpdateMetaDataModel
    {
        List<MetadataInfoModel> updateMetadataList;
        public List<MetadataInfoModel> UpdateMetadataList
        {
            get
            {
                return this.updateMetadataList;
            }
            set
            {
                this.updateMetadataList = value;
            }
        }
    }
}
