/*
 * Shapes recovery key data for XML serialization: a RecoveryKeyModel ties a drive letter to a list
 * of VolumeKeyProtectorModel entries, each holding a protector ID and a numerical password.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Utility.Model
{
    /// <summary>
    /// XmlType renames this type to RecoveryKey in serialized XML, so readers of that XML depend on
    /// this name rather than on the class name.
    /// </summary>
    [Serializable]
    [XmlType("RecoveryKey")]
    public class RecoveryKeyModel
    {
        string driveLetter;
        List<VolumeKeyProtectorModel> volumeKeyProtectors;
        public string DriveLetter
        {
            get
            {
                return this.driveLetter;
            }
            set
            {
                this.driveLetter = value;
            }
        }
        public List<VolumeKeyProtectorModel> VolumeKeyProtectors
        {
            get
            {
                return this.volumeKeyProtectors;
            }
            set
            {
                this.volumeKeyProtectors = value;
            }
        }
    }

    [Serializable]
    [XmlType("VolumeKeyProtector")]
    public class VolumeKeyProtectorModel
    {
        string protectorID;
        /// <summary>
        /// Kept as a plain string and serialized like any other public property.
        /// </summary>
        string numericalPassword;
        public string ProtectorID
        {
            get
            {
                return this.protectorID;
            }
            set
            {
                this.protectorID = value;
            }
        }

        public string NumericalPassword
        {
            get
            {
                return this.numericalPassword;
            }
            set
            {
                this.numericalPassword = value;
            }
        }
    }
}
