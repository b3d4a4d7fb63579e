/*
 * Tests three extension methods: the newest write time among files matching a pattern, escaping of
 * file names, and copying of same-named properties from Source to Target.
 */
using System;
using System.IO;
using Belveza.IO;
using Belveza.Utils;
using Xunit;

namespace SmallLibraries.Tests
{
    public class IOAndUtilsTests
    {
        [Fact]
        public void GetLastFileWriteTimeFindsTheNewestMatchingFileOrNull()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            var sub = dir.CreateSubdirectory("sub");
            string older = Path.Combine(dir.FullName, "a.txt");
            string newer = Path.Combine(sub.FullName, "b.txt");
            File.WriteAllText(older, "a");
            File.WriteAllText(newer, "b");
            // c.log is written last but never matches *.txt, so its newer time must not win.
            File.WriteAllText(Path.Combine(dir.FullName, "c.log"), "c");
            File.SetLastWriteTime(older, new DateTime(2020, 1, 1));
            File.SetLastWriteTime(newer, new DateTime(2021, 6, 1));

            // The default search reaches sub, so b.txt wins. Limited to the top directory, only
            // a.txt remains; no match gives null.
            Assert.Equal(new DateTime(2021, 6, 1), dir.GetLastFileWriteTime("*.txt"));
            Assert.Equal(new DateTime(2020, 1, 1), dir.GetLastFileWriteTime("*.txt", SearchOption.TopDirectoryOnly));
            Assert.Null(dir.GetLastFileWriteTime("*.xml"));
            dir.Delete(true);
        }

        [Fact]
        public void EscapeFileNameReplacesInvalidCharactersOfTheNameOnly()
        {
            Assert.Equal("a_b.txt", "a\0b.txt".EscapeFileName());
            // Slashes in the directory part stay as they are.
            Assert.Equal("/tmp/x/ab.txt", "/tmp/x/ab.txt".EscapeFileName());
        }

        public class Source
        {
            public int Count { get; set; } = 5;
            public int? Limit { get; set; }
            public string Name { get; set; } = "n";
            public string Extra { get; set; } = "e";
        }

        /// <summary>
        /// Each property tests one case: Count goes from int to int?, Limit from a null int? into
        /// int, Name from string into int, and Extra has no counterpart.
        /// </summary>
        public class Target
        {
            public int? Count { get; set; }
            public int Limit { get; set; } = 7;
            public int Name { get; set; }
        }

        [Fact]
        public void CopyPropertiesCopiesIntoNullablesAndReportsErrorsAndMissing()
        {
            var target = new Target();
            CopyPropertiesResult result = new Source().CopyProperties(target);

            Assert.Equal(5, target.Count);
            // The null Limit leaves Target's 7 unchanged. The failed string-to-int conversion is
            // recorded under Name, and Extra is reported as missing.
            Assert.Equal(7, target.Limit);
            Assert.True(result.ErrorProperties.ContainsKey("Name"));
            Assert.Equal(new[] { "Extra" }, result.MissingProperties);
            Assert.Throws<ArgumentNullException>(() => new Source().CopyProperties(null));
        }
    }
}
