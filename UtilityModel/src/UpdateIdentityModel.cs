/*
 * Identifies an update by a GUID kept as a string plus a revision number; the string is not
 * parsed, and the revision is zero until set.
 */
namespace Utility.Model
{
    public class UpdateIdentityModel
    {
        string updateGuid;
        int revisionNumber;
        public string UpdateGuid
        {
            get
            {
                return this.updateGuid;
            }
            set
            {
                this.updateGuid = value;
            }
        }
        public int RevisionNumber
        {
            get
            {
                return this.revisionNumber;
            }
            set
            {
                this.revisionNumber = value;
            }
        }
    }
}
