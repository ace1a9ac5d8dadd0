/*
 * Uploads a file of random bytes through FtpFileProxy and SFtpFileProxy, then reads the stored
 * copy straight from the server's root folder on local disk. Users, passwords, ports, the host key
 * and the roots all come from environment variables. Each test uses a new GUID folder, so runs
 * never share paths. Results are read from UploadFile's bool, and the failing cases also check
 * that no folder was made.
 */
using System;
using System.IO;
using CSharpRPA.FileHelpers;
using Xunit;

namespace CSharpRPA.Tests;

/// <summary>
/// Uploads to the run's FTP and SSH servers on loopback.
/// </summary>
public class FileTransferTests
{
    private static string Env(string name) => Environment.GetEnvironmentVariable(name);

    /// <summary>
    /// Each call builds a new proxy. FTP_PORT must hold an integer or int.Parse throws.
    /// </summary>
    private static FtpFileProxy Ftp(string password) => new FtpFileProxy(Env("FTP_USER"), password, "127.0.0.1", int.Parse(Env("FTP_PORT")));

    /// <summary>
    /// Without an explicit key, the expected fingerprint is taken from SFTP_HOSTKEY.
    /// </summary>
    private static SFtpFileProxy Sftp(string password, string hostKey = null) =>
        new SFtpFileProxy(Env("SFTP_USER"), password, "127.0.0.1", int.Parse(Env("SFTP_PORT"))) { HostKeyFingerprint = hostKey ?? Env("SFTP_HOSTKEY") };

    private static string MakeFile()
    {
        string path = Path.Combine(TestFolder.Create(), "upload.bin");
        // A GUID gives 16 fresh bytes, so a file left over from another run cannot match.
        File.WriteAllBytes(path, Guid.NewGuid().ToByteArray());
        return path;
    }

    [Fact]
    public void FtpUploadFile_CreatesTheFoldersAndTakesARelativePathFromTheRoot()
    {
        string file = MakeFile();
        string folder = Guid.NewGuid().ToString("N");

        Assert.True(Ftp(Env("FTP_PASSWORD")).UploadFile(file, $"/{folder}/a/b/report.bin"));
        // The second path has no leading slash and must still land under FTP_ROOT, as the
        // Path.Combine below expects.
        Assert.True(Ftp(Env("FTP_PASSWORD")).UploadFile(file, $"{folder}/top.bin"));

        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(Env("FTP_ROOT"), folder, "a", "b", "report.bin")));
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(Env("FTP_ROOT"), folder, "top.bin")));
    }

    [Fact]
    public void SftpUploadFile_CreatesTheFoldersAndTakesARelativePathFromTheRoot()
    {
        string file = MakeFile();
        // SFTP paths are absolute on the server's disk, so the folder starts at SFTP_ROOT. The
        // second upload strips the leading slash to give a relative path.
        string folder = Path.Combine(Env("SFTP_ROOT"), Guid.NewGuid().ToString("N"));

        Assert.True(Sftp(Env("SFTP_PASSWORD")).UploadFile(file, $"{folder}/a/b/report.bin"));
        Assert.True(Sftp(Env("SFTP_PASSWORD")).UploadFile(file, $"{folder.TrimStart('/')}/top.bin"));

        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(folder, "a", "b", "report.bin")));
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(folder, "top.bin")));
    }

    [Fact]
    public void SftpUploadFile_RefusesAServerWithAnotherHostKey()
    {
        string file = MakeFile();
        string folder = Path.Combine(Env("SFTP_ROOT"), Guid.NewGuid().ToString("N"));

        // A well-formed SHA256 fingerprint that is not the server's. The upload must return false
        // before any folder is made.
        Assert.False(Sftp(Env("SFTP_PASSWORD"), "SHA256:" + new string('A', 43)).UploadFile(file, $"{folder}/report.bin"));
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public void UploadFile_WrongPasswordGivesFalse()
    {
        string file = MakeFile();

        // A bad password must give false rather than throw, for both protocols.
        Assert.False(Ftp("wrong").UploadFile(file, "/refused/report.bin"));
        Assert.False(Sftp("wrong").UploadFile(file, Env("SFTP_ROOT") + "/refused/report.bin"));
        Assert.False(Directory.Exists(Path.Combine(Env("FTP_ROOT"), "refused")));
        Assert.False(Directory.Exists(Path.Combine(Env("SFTP_ROOT"), "refused")));
    }
}
