/*
 * Runs FileSystemHelper's folder and line-editing calls against a folder named by a fresh GUID
 * under the temp path, so each test instance has its own root that nothing else touches. Dispose
 * makes every file in that root writeable before the recursive delete, so read-only files left by
 * a test are cleared first.
 */
using System;
using System.IO;
using RALLAZO.Infrastructures;
using Xunit;

namespace RALLAZO.Tests.Infrastructures
{
    public class FileSystemHelperTests : IDisposable
    {
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "fsh-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_Root)) { FileSystemHelper.MakeAllFilesWriteable(m_Root); Directory.Delete(m_Root, true); }
        }

        [Fact]
        public void FolderContentIsCopiedMadeWriteableAndDeleted()
        {
            // With true the path is created on disk, since the next lines write files into both
            // folders without creating them.
            string sub = FileSystemHelper.MakePath(true, m_Root, "src", "sub");
            string src = Path.GetDirectoryName(sub), dst = Path.Combine(m_Root, "dst");
            File.WriteAllText(Path.Combine(src, "a.txt"), "A");
            File.WriteAllText(Path.Combine(sub, "b.txt"), "B");
            // The read-only file checks that copying and MakeAllFilesWriteable both reach into
            // subfolders.
            File.SetAttributes(Path.Combine(sub, "b.txt"), FileAttributes.ReadOnly);

            FileSystemHelper.CopyFolderContent(src, dst);
            Assert.Equal("A", FileSystemHelper.ReadFile(Path.Combine(dst, "a.txt")));
            Assert.Equal("B", FileSystemHelper.ReadFile(Path.Combine(dst, "sub", "b.txt")));

            FileSystemHelper.MakeAllFilesWriteable(src);
            // The attributes end as exactly Normal, not just without ReadOnly.
            Assert.Equal(FileAttributes.Normal, File.GetAttributes(Path.Combine(sub, "b.txt")));

            FileSystemHelper.DeleteFolderContent(dst);
            // DeleteFolderContent empties the folder but keeps the folder itself.
            Assert.True(Directory.Exists(dst));
            Assert.Empty(Directory.GetFileSystemEntries(dst));
            Assert.Throws<ArgumentException>(() => FileSystemHelper.MakePath(false));
        }

        [Fact]
        public void LinesAreAppendedModifiedAndDeletedAtTheEnd()
        {
            Directory.CreateDirectory(m_Root);
            string file = Path.Combine(m_Root, "lines.txt");
            File.WriteAllText(file, string.Empty);

            FileSystemHelper.AppendLines(file, new[] { "one", "two" });
            // The count overload writes the text that many times, giving two lines of "x".
            FileSystemHelper.AppendLines(file, 2, "x");
            Assert.Equal(new[] { "one", "two", "x", "x" }, File.ReadAllLines(file));

            FileSystemHelper.ModifyLines(file, new[] { "+3", "+4" });
            FileSystemHelper.ModifyLines(file, 1, "!");
            Assert.Equal(new[] { "one", "two", "x+3", "x+4!" }, File.ReadAllLines(file));

            FileSystemHelper.DeleteLines(file, 3);
            // Deleting the last 3 of 4 lines leaves "one" with no line break after it.
            Assert.Equal("one", File.ReadAllText(file));
        }

        [Fact]
        public void LineChangesBeyondTheFileOrWithoutLinesAreRejected()
        {
            Directory.CreateDirectory(m_Root);
            string file = Path.Combine(m_Root, "short.txt");
            File.WriteAllText(file, "a\nb");

            // "a\nb" has two lines, so a count of 3 is rejected and the parameter is reported as
            // lines.
            ArgumentException ex = Assert.Throws<ArgumentException>(() => FileSystemHelper.ModifyLines(file, 3, "x"));
            Assert.Equal("lines", ex.ParamName);
            Assert.StartsWith("Argument cannot be greater than number of lines in the file.", ex.Message);
            Assert.Throws<ArgumentException>(() => FileSystemHelper.DeleteLines(file, 3));
            ex = Assert.Throws<ArgumentException>(() => FileSystemHelper.AppendLines(file, new string[0]));
            Assert.StartsWith("Argument cannot be null or empty.", ex.Message);
            // The rejected calls leave the file as it was.
            Assert.Equal(new[] { "a", "b" }, File.ReadAllLines(file));

            FileSystemHelper.DeleteLines(file, 2);
            Assert.True(FileSystemHelper.IsEmptyFile(file));
        }
    }
}
