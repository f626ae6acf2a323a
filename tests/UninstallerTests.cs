/*
 * Runs the two uninstaller executables under mono, and the SVS classes in-process, against a
 * temporary layer file named by SVS_LAYERS. The tests then check the file's contents, the console
 * output or the call results. The file holds one tab-separated line per layer: GUID, name, type,
 * active flag and active-on-start flag. Each test writes its own layer set before acting, and the
 * constructor and Dispose set up and remove the file around it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using SVS;
using Xunit;

// All tests share the SVS stand-in's layer file (SVS_LAYERS): one class, so none run in parallel.
public class UninstallerTests : IDisposable
{
    /// <summary>
    /// GetTempFileName creates an empty file, and xUnit builds a new instance per test, so each
    /// test gets its own path.
    /// </summary>
    readonly string layerFile = Path.GetTempFileName();

    public UninstallerTests()
    {
        // Set in this process for the Virtualization and svsLayer objects that the last two tests
        // use directly.
        Environment.SetEnvironmentVariable("SVS_LAYERS", layerFile);
    }

    public void Dispose()
    {
        File.Delete(layerFile);
    }

    string RunUnderMono(string program)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program));
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        // Passed explicitly so the child mono process reads the same file.
        start.EnvironmentVariables["SVS_LAYERS"] = layerFile;
        using (Process p = Process.Start(start))
        {
            // Output is read fully before WaitForExit so that a full pipe cannot stall the child.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }

    [Fact]
    public void HPVFFUninstallerDeletesOnlyTheFirefoxLayers()
    {
        // Two Firefox layers, one active and one not and differing in case, plus one active Office
        // layer.
        File.WriteAllText(layerFile, "{A}\tMozilla Firefox\t0\t1\t1\n{B}\tfirefox\t0\t0\t0\n{C}\tOffice\t0\t1\t1\n");

        string output = RunUnderMono("HPVFFUninstaller.exe");

        Assert.Equal("{C}\tOffice\t0\t1\t1\n", File.ReadAllText(layerFile));
        Assert.Contains("Mozilla Firefox: deleted", output);
        Assert.Contains("firefox: deleted", output);
    }

    [Fact]
    public void FirefoxXpeUninstallerDeletesAllLayers()
    {
        File.WriteAllText(layerFile, "{A}\tMozilla Firefox\t0\t1\t1\n{C}\tOffice\t0\t0\t0\n");

        RunUnderMono("FIREFOX_XPE_Uninstaller.exe");

        // Unlike HPVFFUninstaller, this one also removes the non-Firefox layer, leaving the file
        // empty.
        Assert.Equal("", File.ReadAllText(layerFile));
    }

    [Fact]
    public void ChangeStatusTogglesAKnownLayerOnly()
    {
        File.WriteAllText(layerFile, "{A}\tMozilla Firefox\t0\t0\t0\n");
        svsLayer layer = new svsLayer("{A}", "Mozilla Firefox", "0", false, false);
        // {X} has no line in the file, so its toggle fails and isActive stays true.
        svsLayer unknown = new svsLayer("{X}", "unknown", "0", true, false);

        Assert.Equal("active", layer.changeStatus());
        // Only the active field flips from 0 to 1, and active-on-start stays 0.
        Assert.Equal("{A}\tMozilla Firefox\t0\t1\t0\n", File.ReadAllText(layerFile));
        Assert.Equal("deactive", layer.changeStatus());
        Assert.False(layer.isActive);
        Assert.Equal("error couldn't change layer status", unknown.changeStatus());
        Assert.True(unknown.isActive);
    }

    [Fact]
    public void CreatedLayerIsFoundNamedAndDeleted()
    {
        File.WriteAllText(layerFile, "");
        Virtualization svs = new Virtualization();
        StringBuilder created, found, name;

        Assert.Equal(Virtualization.ERROR_SUCCESS, svs.FSL2CreateLayer("Firefox", Virtualization.LAYER_TYPE_NORMAL, false, out created));
        Assert.Equal(Virtualization.ERROR_SUCCESS, svs.FSL2FindFirstLayer(ref svs.fslFind, out found, false));
        Assert.Equal(created.ToString(), found.ToString());
        // Only one layer exists, so the next search step fails.
        Assert.NotEqual(Virtualization.ERROR_SUCCESS, svs.FSL2FindNextLayer(ref svs.fslFind, out found));
        Assert.Equal(Virtualization.ERROR_SUCCESS, svs.FSL2GetLayerInfo(created.ToString(), svs.pInfo));
        Assert.Equal("Firefox", svs.pInfo.name);
        Assert.Equal(Virtualization.ERROR_SUCCESS, svs.FSL2GetLayerNameFromGUID(created.ToString(), out name));
        Assert.Equal("Firefox", name.ToString());
        Assert.Equal(Virtualization.ERROR_SUCCESS, svs.FSL2DeleteLayer(created.ToString(), true));
        // After deletion the file is empty, so a fresh search finds nothing.
        Assert.NotEqual(Virtualization.ERROR_SUCCESS, svs.FSL2FindFirstLayer(ref svs.fslFind, out found, false));
        svs.Dispose();
    }
}
