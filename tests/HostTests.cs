/*
 * Runs the host's Main on a model and a command with --save, capturing what it prints, to check
 * how a throwing command ends: cancelling at the first pick gives Cancelled with no dialog, while
 * any other exception shows a dialog and gives Failed. The model is saved either way.
 */
using System;
using System.IO;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class HostTests
    {
        [Fact]
        public void ACommandThatThrowsEndsCancelledOrFailedAndTheModelIsSaved()
        {
            string Main(string model, string command, string save)
            {
                var output = new StringWriter();
                var console = Console.Out;
                // Console output is redirected so the host's report lines can be checked; the
                // finally restores it even if Main throws.
                Console.SetOut(output);
                try { Example.Host.Main(new[] { Path.Combine(AddIn.Folder, "ObnoRex.ResidentialWaterMonomer.addin"), AddIn.Model(model), command, "--save", save }); }
                finally { Console.SetOut(console); }
                return output.ToString();
            }
            var saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

            // Esc at the first pick is the user cancelling: no dialog.
            var cancelled = Main("gspipes-two.json", "GSCreatePipesCmd", saved);
            Assert.Contains("[Result] Cancelled" + Environment.NewLine, cancelled);
            Assert.DoesNotContain("[TaskDialog]", cancelled);
            Assert.Contains("[Saved] " + saved, cancelled);

            // Any other exception fails the command, shown; what it committed (the drainage detail) is saved.
            var failed = Main("large-apartment.json", "LargeApartmentCmd", saved);
            Assert.Contains("[TaskDialog] LargeApartmentCmd: FileNotFoundException", failed);
            Assert.Contains("[Result] Failed: FileNotFoundException", failed);
            Assert.Contains("[Saved] " + saved, failed);
            // Both runs write the same file, so this reads the failed run's save.
            Assert.Contains("标准层2F1单元排水大样图", File.ReadAllText(saved));
        }
    }
}
