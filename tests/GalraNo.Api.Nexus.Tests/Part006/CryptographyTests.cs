/*
 * Tests SecureStringEncryptionProvider, which wraps EncryptionProvider. Also tests the string
 * extensions that make SecureStrings and encrypted database arguments, and the ZipArchive
 * ExtractToDirectory extension with its progress reports. Zip builds a small archive in memory.
 * SyncProgress collects reports on the calling thread. Extraction runs in temporary directories
 * that are deleted in finally.
 */
using System.IO.Compression;
using System.Security;
using System.Text;
using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Extensions;
using GalraNo.Api.Nexus.Common.Models;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part006
{
    /// <summary>SecureString encryption and the string and zip extensions.</summary>
    public class CryptographyTests
    {
        /// <summary>
        /// xUnit creates a new test-class instance for each test, so each test gets its own
        /// provider.
        /// </summary>
        private readonly SecureStringEncryptionProvider _provider = new SecureStringEncryptionProvider(new EncryptionProvider());

        [Fact]
        public void ASecureStringRoundTripsThroughThePasswordKey()
        {
            // The non-ASCII character checks that the text encoding survives the round trip.
            var encrypted = _provider.GetEncryptedData("S3cret! ü".ToSecureString());

            Assert.NotEqual("S3cret! ü", encrypted);
            // Passing false selects the password key for decryption.
            Assert.Equal("S3cret! ü", _provider.ConvertToUnsecureString(_provider.GetSecureString(encrypted, false)));
            // EncryptionProvider's password key with Encoding.Unicode also reads this ciphertext,
            // so GetEncryptedData uses that key and encoding.
            Assert.Equal("S3cret! ü", new EncryptionProvider().DecryptWithPasswordKeyToString(encrypted, Encoding.Unicode));
        }

        [Fact]
        public void TheUserKeyDecryptsWhatItEncryptedAndThePasswordKeyDoesNot()
        {
            var encrypted = new EncryptionProvider().EncryptWithUserKey("apiuser", Encoding.Unicode);

            // Passing true selects the user key, which matches how this value was encrypted.
            Assert.Equal("apiuser", _provider.GetSecureString(encrypted, true).ToUnsecureString());
            // Decrypting user-key text with the password key throws a CryptographicException or
            // one of its subclasses.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => _provider.GetSecureString(encrypted, false));
            Assert.Throws<ArgumentNullException>(() => _provider.ConvertToUnsecureString(null));
        }

        [Theory]
        [InlineData("  ")]
        public void BlankTextGivesNoSecureString(string text)
        {
            // Whitespace-only text gives null rather than an empty SecureString.
            Assert.Null(text.ToSecureString());
        }

        [Fact]
        public void TheDatabaseArgumentsAreEncryptedWithThePasswordKey()
        {
            var uid = "sa".ToGalraNoEncryptedUid();

            // The user id and password forms give identical output for the same input, so both
            // encrypt the same way and deterministically.
            Assert.Equal(uid, "sa".ToGalraNoEncryptedPassword());
            Assert.Matches("^[0-9A-F]+$", uid);
            // The output is upper-case hex that AesEncryptionProvider.Decrypt turns back into the
            // plain text.
            Assert.Equal("sa", new GalraNo.Api.Common.Encryption.AesEncryptionProvider().Decrypt(uid));
        }

        [Fact]
        public void ExtractsOverExistingFilesAndReportsEachEntry()
        {
            var target = Directory.CreateTempSubdirectory("h3zip").FullName;
            try
            {
                File.WriteAllText(Path.Combine(target, "app.config"), "old");
                var reports = new List<ProgressReporting>();

                // "bin/" has no content and stands for a directory, yet it counts as an entry, so
                // three entries give three reports.
                using (var zip = Zip(("app.config", "new"), ("bin/", null), ("bin/service.exe", "exe")))
                {
                    // SyncProgress is used because Progress<T> posts reports asynchronously, so
                    // they could arrive after the call returns; the value 40 is copied into every
                    // report.
                    zip.ExtractToDirectory(target, true, ServiceType.RelayClient, new SyncProgress(reports.Add), 40);
                }

                Assert.Equal("new", File.ReadAllText(Path.Combine(target, "app.config")));
                Assert.Equal("exe", File.ReadAllText(Path.Combine(target, "bin", "service.exe")));
                Assert.Equal(new[] { "Extracting file: 1 of 3", "Extracting file: 2 of 3", "Extracting file: 3 of 3" }, reports.Select(r => r.Message));
                Assert.All(reports, r => Assert.Equal((40, ServiceType.RelayClient), (r.Progress, r.ServiceType)));

                using (var zip = Zip(("app.config", "newer")))
                {
                    // With overwrite false, the existing app.config makes extraction throw an
                    // IOException.
                    Assert.Throws<IOException>(() => zip.ExtractToDirectory(target, false, ServiceType.RelayClient));
                }
            }
            finally
            {
                Directory.Delete(target, true);
            }
        }

        /// <summary>
        /// Both rows climb out of the target, one directly and one through a subfolder whose ".."
        /// goes past it.
        /// </summary>
        [Theory]
        [InlineData("../outside.txt")]
        [InlineData("sub/../../outside.txt")]
        public void AnEntryOutsideTheTargetIsRefused(string entry)
        {
            var root = Directory.CreateTempSubdirectory("h3zip").FullName;
            // The target is a subfolder, so an escaping entry would land in the temporary root,
            // where its absence can be checked.
            var target = Path.Combine(root, "app");
            try
            {
                using var zip = Zip((entry, "x"));

                Assert.Throws<IOException>(() => zip.ExtractToDirectory(target, true, ServiceType.Api));
                // No file was written outside the target before the refusal.
                Assert.False(File.Exists(Path.Combine(root, "outside.txt")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Builds a readable archive from name and text pairs; a null text creates an entry with no
        /// content.
        /// </summary>
        private static ZipArchive Zip(params (string Name, string Text)[] entries)
        {
            var stream = new MemoryStream();
            // leaveOpen keeps the stream alive when the writer is disposed, which finishes the
            // archive; the stream is then rewound and reopened for reading.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var (name, text) in entries)
                {
                    var entry = zip.CreateEntry(name);
                    if (text != null)
                    {
                        using var writer = new StreamWriter(entry.Open());
                        writer.Write(text);
                    }
                }
            }
            stream.Position = 0;
            // The caller disposes the returned archive, which also disposes the stream.
            return new ZipArchive(stream, ZipArchiveMode.Read);
        }

        /// <summary>
        /// Calls the callback at once on the reporting thread, so reports are collected in order.
        /// </summary>
        private sealed class SyncProgress : IProgress<ProgressReporting>
        {
            private readonly Action<ProgressReporting> _report;
            public SyncProgress(Action<ProgressReporting> report) => _report = report;
            public void Report(ProgressReporting value) => _report(value);
        }
    }
}
