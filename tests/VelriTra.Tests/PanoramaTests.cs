/*
 * Tests three parts of the cams handling: the JSON converter that turns a cams list into
 * PelravexInstance objects, the config entry that wraps one instance, and InstanceRepository,
 * which loads images either from a list URL or from local folders. The repository tests share the
 * static Properties.Settings.Default values. Each repository test writes those values before it
 * builds and initializes a repository, so one test's settings never reach the next. The converter
 * tests check which entries are kept, the order they come back in, and the result code for each
 * kind of unusable input.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using VelriTra.Helpers.Configuration;
using VelriTra.InstanceObjects.JSonConverters;
using VelriTra.LocationObjects;
using VelriTra.Repositories;
using Xunit;
using static VelriTra.InstanceObjects.JSonConverters.JSonToPelravexInstanceListConverterResult;

namespace VelriTra.Tests
{
    public class CamsListConverterTests
    {
        [Fact]
        public void SuccessKeepsTheValidInstancesSortedByCountryCustomerAndName()
        {
            // Four complete entries are mixed with four the assertions expect to be dropped: one
            // has no camId, one has id 0, one has no name, and one has a string id.
            var result = JSonToPelravexInstanceListConverter.parseInstanceJSonString(@"[
                { ""id"": 1, ""camId"": ""a"", ""country"": ""Norway"", ""customerName"": ""C"", ""name"": ""Fjord"" },
                { ""id"": 2, ""camId"": ""b"", ""country"": ""Austria"", ""customerName"": ""B"", ""name"": ""Lake"" },
                { ""id"": 3, ""camId"": ""c"", ""country"": ""Austria"", ""customerName"": ""A"", ""name"": ""Peak"" },
                { ""id"": 4, ""camId"": ""d"", ""country"": ""Austria"", ""customerName"": ""B"", ""name"": ""Hut"" },
                { ""id"": 5, ""country"": ""Austria"", ""name"": ""No cam"" },
                { ""id"": 0, ""camId"": ""e"", ""country"": ""Austria"", ""name"": ""No id"" },
                { ""id"": 6, ""camId"": ""f"", ""country"": ""Austria"" },
                { ""id"": ""seven"", ""camId"": ""g"", ""name"": ""Bad id"" }
            ]");
            Assert.Equal(ConverterResultType.success, result.ConverterResult);
            // Sort trace: Austria comes before Norway. Within Austria, customer A (id 3) comes
            // before B. Within B, Hut (4) comes before Lake (2), and Norway's Fjord (1) is last.
            Assert.Equal(new[] { 3, 4, 2, 1 }, result.ConverterResultList.Select(i => i.ID));
        }

        [Fact]
        public void NoArrayOrNoUsableEntryIsTheWrongFormatAndAnEmptyArrayMissesTheEntries()
        {
            // An object instead of an array, text that is not JSON, and an array of non-object
            // values all give wrongformat. Only a well-formed empty array gives
            // instancesentrymissing.
            Assert.Equal(ConverterResultType.wrongformat, JSonToPelravexInstanceListConverter.parseInstanceJSonString("{ \"id\": 1 }").ConverterResult);
            Assert.Equal(ConverterResultType.wrongformat, JSonToPelravexInstanceListConverter.parseInstanceJSonString("not json").ConverterResult);
            Assert.Equal(ConverterResultType.wrongformat, JSonToPelravexInstanceListConverter.parseInstanceJSonString("[1, \"x\"]").ConverterResult);
            Assert.Equal(ConverterResultType.instancesentrymissing, JSonToPelravexInstanceListConverter.parseInstanceJSonString("[]").ConverterResult);
        }
    }

    public class ConfigEntryTests
    {
        /// <summary>
        /// The defaults build a complete instance with the fixed CamId "cam". The update tests
        /// override one argument at a time, so each differs from the entry by a single value.
        /// </summary>
        private static PelravexInstance Web(int id = 1, string name = "Harbour", string country = "Norway", string location = "Bergen", string customer = "Office")
        {
            return new PelravexInstance() { ID = id, CamId = "cam", Name = name, Country = country, Location = location, CustomerName = customer };
        }

        [Fact]
        public void TheEntryCopiesTheInstanceAndStartsInactiveAndNotNew()
        {
            var entry = new PelravexInstanceConfigEntry(Web());
            // Joining all six fields checks in one assertion that the entry took every value from
            // the instance.
            Assert.Equal("1 cam Harbour Norway Bergen Office", string.Join(" ", entry.ID, entry.CamId, entry.Name, entry.Country, entry.Location, entry.CustomerName));
            Assert.False(entry.Active);
            Assert.False(entry.isNew);

            string changed = null;
            // The handler keeps the last property name raised, which shows that setting Active
            // announces itself by that exact name.
            entry.PropertyChanged += (s, e) => changed = e.PropertyName;
            entry.Active = true;
            Assert.Equal("Active", changed);
        }

        [Fact]
        public void AnUpdateReportsOnlyChangesOfNameCountryOrLocationOfTheSameId()
        {
            // The update returns true when name, country or location differs for the same id.
            Assert.True(new PelravexInstanceConfigEntry(Web()).updateWithWebInformation(Web(name: "Port")));
            Assert.True(new PelravexInstanceConfigEntry(Web()).updateWithWebInformation(Web(country: "Sweden")));
            Assert.True(new PelravexInstanceConfigEntry(Web()).updateWithWebInformation(Web(location: "Oslo")));

            var entry = new PelravexInstanceConfigEntry(Web());
            // A changed customer is taken over but still returns false, so a caller that acts only
            // on the return value will not notice it.
            Assert.False(entry.updateWithWebInformation(Web(customer: "New office")));
            Assert.Equal("New office", entry.CustomerName);

            // With a different id the update returns false and Name keeps "Harbour", so
            // information for another instance is ignored.
            Assert.False(entry.updateWithWebInformation(Web(id: 2, name: "Other")));
            Assert.Equal("Harbour", entry.Name);
        }
    }

    // The cams list comes from the list host stand-in, which the test run reaches as its http_proxy.
    public class InstanceRepositoryTests
    {
        /// <summary>
        /// Mode 1 loads from url and mode 2 from the semicolon-separated directories. All three
        /// settings are overwritten before the repository is built and initialized, so values from
        /// an earlier test cannot carry over.
        /// </summary>
        private static InstanceRepository Load(int mode, string url = "", string directories = "")
        {
            Properties.Settings.Default.instanceRepositoryMode = mode;
            Properties.Settings.Default.instanceListUrl = url;
            Properties.Settings.Default.localImageDirectories = directories;
            var repository = new InstanceRepository();
            repository.initializeInstanceRepository();
            return repository;
        }

        [Fact]
        public void MovesAndLookAheadsWrapAroundInBothDirections()
        {
            var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            foreach (var name in new[] { "a.jpg", "b.png", "c.jpg", "notes.txt" })
                File.WriteAllText(Path.Combine(directory, name), "");

            // The second directory does not exist and must not stop the load. The real folder is
            // deleted right after loading, so the later assertions pass only if the file list was
            // read during initialization.
            var repository = Load(2, directories: directory + ";" + Path.Combine(directory, "missing"));
            Directory.Delete(directory, true);
            Assert.True(repository.hasImages());
            // There is no current instance until the first move.
            Assert.Null(repository.CurrentInstance);

            // From no current instance, moveNext(1) lands on "a". getNext looks relative to the
            // current image without moving: +1 gives b, -1 wraps to c, and +4 gives (0+4)%3 = 1,
            // b. moveNext(-1) from a wraps to c, and moveNext(5) from c gives (2+5)%3 = 1, b.
            // notes.txt is never counted.
            repository.moveNext(1);
            Assert.Equal("a", repository.CurrentInstance.Name);
            Assert.Equal("b", repository.getNext(1).Name);
            Assert.Equal("c", repository.getNext(-1).Name);
            Assert.Equal("b", repository.getNext(4).Name);
            Assert.Equal("a", repository.CurrentInstance.Name);
            repository.moveNext(-1);
            Assert.Equal("c", repository.CurrentInstance.Name);
            repository.moveNext(5);
            Assert.Equal("b", repository.CurrentInstance.Name);
            Assert.Equal(2, repository.CurrentInstance.ID);
            Assert.NotNull(repository.CurrentInstance.ImageSourceAndDetailsProvider);
        }

        [Fact]
        public void TheCamsListGivesImagesAndAFailedOrEmptyLoadNone()
        {
            // The list is fetched over the http_proxy of the test run, and its first entry after
            // loading is Lakeside.
            var repository = Load(1, "http://api.cam-panoramas.example/1.0/cams");
            Assert.True(repository.hasImages());
            repository.moveNext(1);
            Assert.Equal("Lakeside", repository.CurrentInstance.Name);
            Assert.NotNull(repository.CurrentInstance.ImageSourceAndDetailsProvider);

            // An unknown list URL or a missing folder leaves the repository without images instead
            // of throwing.
            Assert.False(Load(1, "http://api.cam-panoramas.example/1.0/missing").hasImages());
            Assert.False(Load(2, directories: Path.Combine(Path.GetTempPath(), "missing-folder")).hasImages());
        }
    }
}
