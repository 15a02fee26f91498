/*
 * Checks that starting the host puts a cad64 folder under the add-in folder on the process PATH.
 */
using System;
using System.IO;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartPutsTheDrawingLibraryFolderOnThePath()
        {
            Assert.NotNull(AddIn.Host.Application);
            var path = Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator);
            Assert.Contains(path, p => p.EndsWith(@"\cadwall\cad64") && p.StartsWith(AddIn.Folder.TrimEnd('/')));
        }
    }
}
