/*
 * Checks how the models come out of and go back into XmlSerializer, and that ModelBase raises
 * PropertyChanged. Write and Read serialize one model type to and from a string, so each test can
 * inspect the raw XML with LINQ to XML and also compare the values read back. Together the tests
 * pin down root and element names, the text written for booleans, and the order and count of list
 * elements.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Utility.Enums;
using Utility.Model;
using Xunit;

public class ModelTests
{
    private static string Write<T>(T model)
    {
        var writer = new StringWriter();
        new XmlSerializer(typeof(T)).Serialize(writer, model);
        return writer.ToString();
    }

    private static T Read<T>(string xml)
    {
        return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
    }

    /// <summary>
    /// "TRUE" giving true shows the case is ignored; "yes" shows that unrecognised text leaves the
    /// value false instead of throwing.
    /// </summary>
    [Theory]
    [InlineData("TRUE", true)]
    [InlineData("yes", false)]
    public void ProxyEnabledIsReadWhateverTheCaseAndStaysFalseForOtherText(string text, bool expected)
    {
        var model = Read<ProxySettingsModel>("<ProxySettings><ProxyEnabled>" + text + "</ProxyEnabled></ProxySettings>");

        Assert.Equal(expected, model.ProxyEnabled);
    }

    [Fact]
    public void ProxyEnabledIsWrittenAsTrueOrFalse()
    {
        var enabled = XElement.Parse(Write(new ProxySettingsModel { ProxyEnabled = true, ProxyServer = "proxy" }));
        // A new model is expected to hold false, so the second document shows how false is
        // written.
        var disabled = XElement.Parse(Write(new ProxySettingsModel()));

        Assert.Equal("ProxySettings", enabled.Name.LocalName);
        // The text is capitalised, as bool.ToString gives it, not the lowercase form of XML
        // Schema.
        Assert.Equal("True", enabled.Element("ProxyEnabled").Value);
        Assert.Equal("False", disabled.Element("ProxyEnabled").Value);
    }

    [Fact]
    public void RecoveryKeyWritesItsElementNamesAndKeepsALeadingZeroPassword()
    {
        // The first password starts with a zero, which must survive the round trip, so the value
        // has to stay a string and not become a number.
        var key = new RecoveryKeyModel
        {
            DriveLetter = "C:",
            VolumeKeyProtectors = new List<VolumeKeyProtectorModel>
            {
                new VolumeKeyProtectorModel { ProtectorID = "{A}", NumericalPassword = "012345-678901" },
                new VolumeKeyProtectorModel { ProtectorID = "{B}", NumericalPassword = "111111-222222" }
            }
        };

        var xml = Write(key);
        var root = XElement.Parse(xml);

        Assert.Equal("RecoveryKey", root.Name.LocalName);
        // Descendants counts the protector elements at any depth, so the test does not depend on
        // what wraps them.
        Assert.Equal(2, root.Descendants("VolumeKeyProtector").Count());
        Assert.Equal("012345-678901", Read<RecoveryKeyModel>(xml).VolumeKeyProtectors[0].NumericalPassword);
    }

    [Fact]
    public void WifiDetailsWritesOneWifiDetailPerProfileAndReadsAllValuesBack()
    {
        // The second profile has no user name or password, so writing must get past null values;
        // only the first profile is compared after reading back.
        var wifi = new WifiModel
        {
            wifiSettingsModel = new List<WifiConfigurationModel>
            {
                new WifiConfigurationModel("Office", "alice", "secret", WifiSecurityType.WPA2Enterprise, true, true),
                new WifiConfigurationModel("Guest", null, null, WifiSecurityType.Open, false, false)
            }
        };

        var xml = Write(wifi);
        var read = Read<WifiModel>(xml).wifiSettingsModel[0];

        // The root's direct children are exactly the two profiles, each a WifiDetail element, in
        // the order they were given.
        Assert.Equal(new[] { "WifiDetail", "WifiDetail" }, XElement.Parse(xml).Elements().Select(e => e.Name.LocalName));
        Assert.Equal(("Office", "alice", "secret", WifiSecurityType.WPA2Enterprise, true, true),
            (read.SSID, read.UserName, read.Password, read.SecurityType, read.AutoConnect, read.HiddenNetwork));
    }

    /// <summary>
    /// A minimal subclass that only gives the test a way to call OnPropertyChanged.
    /// </summary>
    private class NamedModel : ModelBase
    {
        public string Name
        {
            set { this.OnPropertyChanged("Name"); }
        }
    }

    [Fact]
    public void ModelBaseRaisesPropertyChangedWithTheGivenName()
    {
        var model = new NamedModel();
        var raised = new List<string>();
        model.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

        model.Name = "x";

        // Exactly one event is raised, carrying the name that was passed in.
        Assert.Equal(new[] { "Name" }, raised);
    }
}
