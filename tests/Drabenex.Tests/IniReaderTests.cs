/*
 * Checks IniReader on a file that has a blank line and spaces around '='. Section and key names
 * match regardless of case, and values come back trimmed. A write replaces a key, adds a key to an
 * existing section or appends a new section without disturbing the others. An absent key or file
 * reads as an empty string.
 */
using System.IO;
using Drabenex.Course.WPF.CourseLibrary.tools;
using Xunit;

namespace Drabenex.Tests
{
    /// <summary>
    /// 各部分共用的 ini 读写：皮肤颜色、服务器地址和素材类别记录都经由它
    /// </summary>
    public class IniReaderTests
    {
        [Fact]
        public void ReadsSectionKeysAndRewritesOrAddsValues()
        {
            var path = Path.Combine(StubServer.NewTempDir(), "app.ini");
            File.WriteAllLines(path, new[] { "[Main]", "DefaultColor1 = #FF3597D4", "", "[MaterialCode]", "JTCode=1" });
            var ini = new IniReader(path);
            Assert.Equal("#FF3597D4", ini.IniReadValue("main", "defaultcolor1"));
            // DefaultColor1 exists only under [Main], so a lookup stays within the section it
            // names.
            Assert.Equal("", ini.IniReadValue("MaterialCode", "DefaultColor1"));

            ini.IniWriteValue("MaterialCode", "JTCode", "7");
            ini.IniWriteValue("Main", "DefaultColor2", "#FF000000");
            ini.IniWriteValue("CourseLibrary", "ShowOnLoad", "true");

            Assert.Equal("7", ini.IniReadValue("MaterialCode", "JTCode"));
            Assert.Equal("#FF000000", ini.IniReadValue("Main", "DefaultColor2"));
            Assert.Equal("#FF3597D4", ini.IniReadValue("Main", "DefaultColor1"));
            Assert.Equal("true", ini.IniReadValue("CourseLibrary", "ShowOnLoad"));
            Assert.Equal("", new IniReader(path + ".missing").IniReadValue("Main", "DefaultColor1"));
        }
    }
}
