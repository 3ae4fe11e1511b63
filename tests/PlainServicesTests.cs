/*
 * Tests services resolved from the root container: JSON and XML serialization, hex conversion,
 * AES, hashing and key generation, file IO and zip. All classes join the "Site" collection, so
 * they share the fixture's started container and run one at a time. FilesAndZipTests works in a
 * unique folder under the site and deletes it on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using SelteRo.Common;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.IO;
using SelteRo.Common2.Services.IO.Zip;
using SelteRo.Common2.Services.Security.Cryptography;
using SelteRo.Common2.Services.Serialization;
using SelteRo.Common2.Services.Serialization.Xml;
using Xunit;
using Options = SelteRo.Common2.Serialization;

namespace SelteRo.Common2.Tests
{
    [Collection("Site")]
    public class JsonAndXmlTests
    {
        public class Item
        {
            public string Name { get; set; }
            /// <summary>
            /// Declared as object, so the deserializer decides which type a nested JSON object
            /// becomes.
            /// </summary>
            public object Data { get; set; }
        }

        [Fact]
        public void Json_serializes_camel_case_and_reads_objects_as_settings()
        {
            var json = GlobalContainer.RootProvider.Resolve<IJsonService>();
            // CamelCase turns Name into "name", and IgnoreNullValues drops the null Data, leaving
            // {"name":"a"}.
            var text = json.SerializeObject(new Item { Name = "a" }, new Options.SerializationOptions { CamelCase = true, IgnoreNullValues = true });
            Assert.Equal("{\"name\":\"a\"}", text);

            // ObjectToSettingsDictionary makes the nested object in the object-typed Data a
            // SettingsDictionary instead of a generic JSON object.
            var item = json.DeserializeObject<Item>("{\"Name\":\"b\",\"Data\":{\"Size\":3}}", new Options.DeserializationOptions { ObjectToSettingsDictionary = true });
            var data = Assert.IsType<SettingsDictionary>(item.Data);
            // The lookup uses "size" while the JSON key is "Size", and the expected 3 shows the
            // key is still found. The 0 is only the fallback.
            Assert.Equal(3, data.GetValue("size", 0));

            var form = new System.Collections.Specialized.NameValueCollection { { "a", null }, { "b", "1" } };
            // The converter writes the collection as an object of key to value, keeping the null
            // value as JSON null and "1" as a string.
            Assert.Equal("{\"a\":null,\"b\":\"1\"}", Newtonsoft.Json.JsonConvert.SerializeObject(form, new Serialization.Json.NameValueCollectionConverter()));
        }

        [Fact]
        public void Json_error_responses_carry_a_message_body()
        {
            // A bare HttpRequestMessage is enough to build the response. Its body wraps the text
            // as {"Message": ...}.
            var response = GlobalContainer.RootProvider.Resolve<IJsonService>().CreateBadRequestResponse(new HttpRequestMessage(), "bad input");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("{\"Message\":\"bad input\"}", response.Content.ReadAsStringAsync().Result);
        }

        public class Settings
        {
            public string Title { get; set; }
        }

        [Fact]
        public void Xml_loads_typed_objects_and_hex_round_trips()
        {
            var xml = GlobalContainer.RootProvider.Resolve<IXmlService>();
            // With root name "config", child elements are mapped onto properties of Settings by
            // name.
            var settings = xml.LoadFromXml<Settings>("<config><Title>t1</Title></config>", "config");
            Assert.Equal("t1", settings.Title);
            // Empty input gives null rather than throwing.
            Assert.Null(xml.LoadFromXml<Settings>("", "config"));

            var convert = GlobalContainer.RootProvider.Resolve<IConvertService>();
            // 171 is above 127, so the round trip covers a byte with the high bit set.
            Assert.Equal(new byte[] { 1, 171 }, convert.HexStringToByteArray(convert.ByteArrayToHexString(new byte[] { 1, 171 })));
        }

        [Fact]
        public void Xml_refuses_document_type_definitions()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "secret");
            // The DOCTYPE declares an external entity that points at the temp file. The expected
            // XmlException shows the document is rejected instead of the entity being expanded.
            Assert.Throws<System.Xml.XmlException>(() => GlobalContainer.RootProvider.Resolve<IXmlService>().LoadContent("<!DOCTYPE r [<!ENTITY e SYSTEM \"file://" + file + "\">]><r>&e;</r>"));
        }
    }

    [Collection("Site")]
    public class CryptographyTests
    {
        private readonly ICryptoService crypto = GlobalContainer.RootProvider.Resolve<ICryptoService>();
        /// <summary>
        /// The host GUID is used below in the same argument position as the salt in the first AES
        /// test.
        /// </summary>
        private readonly string hostGuid = GlobalContainer.RootProvider.Resolve<IHostService>().HostGuid;

        [Fact]
        public void Aes_round_trips_with_given_and_default_keys()
        {
            var secret = crypto.EncryptAes("hello", "pass", "salt-value");
            Assert.Equal("hello", crypto.DecryptAes(secret, "pass", "salt-value"));

            // The boolean overload gives hex output, as the regex checks, and decrypting needs the
            // same flag.
            var hex = crypto.EncryptAes("hello", true);
            Assert.Matches("^[0-9A-Fa-f]+$", hex);
            Assert.Equal("hello", crypto.DecryptAes(hex, true));
        }

        [Fact]
        public void Aes_fails_on_a_wrong_key()
        {
            var secret = crypto.EncryptAes("hello");
            // Assert.Equal is inside the lambda, so either a decryption error or a mismatched
            // result satisfies ThrowsAny.
            Assert.ThrowsAny<Exception>(() => Assert.Equal("hello", crypto.DecryptAes(secret, "OTHERKEY", hostGuid)));
        }

        [Fact]
        public void Hash_and_key_generation()
        {
            // The hash is lowercased first, so the comparison does not depend on the hex case the
            // hasher returns.
            Assert.Equal("2cf24dba5fb0a30e26e83b2ac5b9e29e1b161e5c1fa7425e73043362938b9824", GlobalContainer.RootProvider.Resolve<IHasherService>().GetSha256Hash("hello").ToLowerInvariant());
            var keys = GlobalContainer.RootProvider.Resolve<ICryptoKeyGenerator>();
            // A 256-bit key is 256 / 8 = 32 bytes once decoded from Base64.
            Assert.Equal(32, Convert.FromBase64String(keys.GenerateAesKey(256).Key).Length);
            Assert.NotNull(keys.GenerateRsaKey(1024));
        }
    }

    [Collection("Site")]
    public class FilesAndZipTests : IDisposable
    {
        private readonly string root = Path.Combine(SiteFixture.Site, "test-files-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        [Fact]
        public void IO_writes_reads_lists_and_deletes()
        {
            var io = GlobalContainer.RootProvider.Resolve<IOService>();
            var folder = io.CombinePaths(root, "a");
            io.CreateFolder(folder);
            var file = io.CombinePaths(folder, "one.txt");
            io.WriteFile(file, "content");
            Assert.Equal("content", io.ReadAllText(file));
            // GetFiles returns full paths, so the result equals the combined path exactly.
            Assert.Equal(new[] { file }, io.GetFiles(folder, p => p.EndsWith(".txt")).ToArray());
            // Folder b is never created beforehand, and the next assertion finds the copy, so with
            // these flags the copy creates the missing folder.
            io.CopyFile(file, io.CombinePaths(root, "b", "two.txt"), false, true);
            Assert.True(io.FileExists(io.CombinePaths(root, "b", "two.txt")));
            io.DeleteFolderRecursive(folder);
            Assert.False(io.FolderExists(folder));
        }

        [Fact]
        public void Zip_archives_a_folder_and_extracts_it()
        {
            Directory.CreateDirectory(Path.Combine(root, "src", "sub"));
            File.WriteAllText(Path.Combine(root, "src", "a.txt"), "A");
            File.WriteAllText(Path.Combine(root, "src", "sub", "b.txt"), "B");
            File.WriteAllText(Path.Combine(root, "src", "skip.log"), "L");

            var zip = GlobalContainer.RootProvider.Resolve<IZipService>();
            // IncludeSubfolders adds sub/b.txt, and ExceptFile leaves skip.log out of the archive.
            var bytes = zip.Compress.ArchiveFolder(new FolderZipOptions { Name = Path.Combine(root, "src"), IncludeSubfolders = true, ExceptFile = ".log" });

            var names = new List<string>();
            zip.Extract.ExtractFilesToStream(new MemoryStream(bytes), (s, name) => names.Add(name));
            // Names are normalized to forward slashes and sorted, so the separator and order in
            // the archive do not matter.
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, names.Select(n => n.Replace('\\', '/')).OrderBy(n => n).ToArray());

            Directory.CreateDirectory(Path.Combine(root, "out"));
            File.WriteAllText(Path.Combine(root, "out", "a.txt"), "kept");
            // Overwrite is false: the existing a.txt keeps "kept", while the missing sub/b.txt is
            // still extracted.
            zip.Extract.ExtractToDirectory(new MemoryStream(bytes), Path.Combine(root, "out"), false);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(root, "out", "a.txt")));
            Assert.Equal("B", File.ReadAllText(Path.Combine(root, "out", "sub", "b.txt")));
        }

        [Fact]
        public void Zip_refuses_entries_outside_the_target()
        {
            var stream = new MemoryStream();
            // leaveOpen true keeps the MemoryStream usable after the archive is disposed, which
            // writes the archive's directory. The entry name climbs one level above any target
            // folder.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("../escape.txt").Open()))
                writer.Write("x");

            var extract = GlobalContainer.RootProvider.Resolve<IZipExtract>();
            // Writing left the position at the end, so it is rewound before extracting.
            stream.Position = 0;
            Assert.Throws<IOException>(() => { extract.ExtractToDirectory(stream, Path.Combine(root, "out"), true); });
            // The parent of out stays empty: the entry was not written outside the target.
            Assert.False(File.Exists(Path.Combine(root, "escape.txt")));

            var zipFile = Path.Combine(root, "x.zip");
            File.WriteAllBytes(zipFile, stream.ToArray());
            Assert.Throws<IOException>(() => extract.ExtractFilesToDisk(zipFile, new DirectoryInfo(Path.Combine(root, "out")), true));
            // Assert.Throws matches the type exactly, so this expects System.Exception itself, not
            // a subtype, when the target is the system temp folder.
            Assert.Throws<Exception>(() => extract.ExtractFilesToDisk(zipFile, new DirectoryInfo(Path.GetTempPath()), true));
        }
    }
}
