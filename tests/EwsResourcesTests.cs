using System;
using System.IO;
using Xunit;

namespace BusinessRules.Antivirus.Tests
{
    public class EwsResourcesTests
    {
        [Fact]
        public void DumpPublicFoldersInfo_returns_the_bytes_of_the_script_file()
        {
            var script = File.ReadAllBytes(FindRepoFile(Path.Combine("src", "Properties", "DumpPublicFoldersInfo.ps1")));

            Assert.NotEmpty(script);
            Assert.Equal(script, Properties.Resources.DumpPublicFoldersInfo);
            // The EWS code reads it through its own Resources name.
            Assert.Equal(script, EwsBackgroundScanning.Resources.DumpPublicFoldersInfo);
        }

        /// <summary>The file at <paramref name="relativePath"/> below the first folder above the test output that has it.</summary>
        private static string FindRepoFile(string relativePath)
        {
            for (var folder = new DirectoryInfo(AppContext.BaseDirectory); folder != null; folder = folder.Parent)
            {
                var path = Path.Combine(folder.FullName, relativePath);
                if (File.Exists(path))
                {
                    return path;
                }
            }

            throw new FileNotFoundException("Not found above the test output.", relativePath);
        }
    }
}
