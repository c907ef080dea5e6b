/*
 * These tests check four things: loading a named location list, switching to the test host, the
 * culture fallback of FindOne, and that per-culture names survive a copy into the settings cache
 * and a save and load. Each item is compared as one line of text that Describe builds.
 */
using System.Collections.Generic;
using System.Linq;
using Pelravex.Data.Instances;
using Pelravex.Data.Resources;
using VelriTra.GUI.Models;
using VelriTra.Pelravex.Data;
using VelriTra.Settings;
using Xunit;

namespace VelriTra.Tests
{
    // InstanceList.Load goes through the list host stand-in, which the test run reaches as its
    // http_proxy.
    public class LocationListTests
    {
        private static string Describe(InstanceItem item)
        {
            // Writes each resource as name/type/culture/text, so a null culture shows as an empty
            // field, as in "name/1//Test view".
            return item.Id + " " + item.CamId + " " + item.CustomerId + " " + item.DomainId + " "
                + string.Join(",", item.Resources.Resources.Select(r => r.Name + "/" + r.TypeId + "/" + r.CultureCode + "/" + r.Text));
        }

        [Fact]
        public void LoadReadsEveryEntryOfTheNamedList()
        {
            var list = InstanceList.Load("default");
            // Assert.Equal compares the sequences in order, so the entries must also come back in
            // this order.
            Assert.Equal(new[]
            {
                "101 harbour-01 7 1 name/1/en-US/Harbour,name/1/de-DE/Hafen",
                "102 summit-02 7 1 name/1/en-US/Summit,name/1/de-DE/Gipfel",
                "103 lakeside-03 9 2 name/1/en-US/Lakeside,name/1/de-DE/Seeufer",
            }, list.Instances.Select(Describe));
        }

        [Fact]
        public void TheTestFlagPicksTheTestHost()
        {
            PelravexSettings.Test = true;
            // The flag is static, so finally resets it; a failed assertion would otherwise leave
            // later tests on the test host.
            try
            {
                Assert.Equal(new[] { "901 test-cam-01 1 3 name/1//Test view" }, InstanceList.Load("default").Instances.Select(Describe));
            }
            finally
            {
                PelravexSettings.Test = false;
            }
        }

        [Fact]
        public void AMissingListFails()
        {
            Assert.ThrowsAny<System.Exception>(() => InstanceList.Load("no-such-list"));
        }

        private static ResourceList Resources(params string[] cultures)
        {
            var list = new ResourceList();
            // Each name text holds its own culture, or "neutral" for null, so an assertion can
            // tell which entry FindOne picked.
            foreach (var culture in cultures)
                list.Resources.Add(new ResourceItem() { Name = "name", CultureCode = culture, Text = culture ?? "neutral" });
            // This entry has the requested culture but another name, so a match must need the name
            // first.
            list.Resources.Add(new ResourceItem() { Name = "other", CultureCode = "de-AT", Text = "other" });
            return list;
        }

        [Fact]
        public void FindOnePrefersExactCultureThenLanguageThenNeutralThenAnyWithTheName()
        {
            Assert.Equal("de-AT", Resources("de-DE", null, "de-AT").FindOne("name", "de-AT").Text);
            // There is no de-AT entry, so de-DE wins over the neutral text because it shares the
            // language.
            Assert.Equal("de-DE", Resources("fr-FR", null, "de-DE").FindOne("name", "de-AT").Text);
            Assert.Equal("neutral", Resources("fr-FR", null).FindOne("name", "de-AT").Text);
            // There is no language or neutral match, so the result falls back to an entry with the
            // name, here fr-FR.
            Assert.Equal("fr-FR", Resources("fr-FR", "en-US").FindOne("name", "de-AT").Text);
            Assert.Null(Resources("de-AT").FindOne("title", "de-AT"));
            Assert.Equal("fr-FR", Resources("fr-FR", null).FindOne("name").Text);
        }

        [Fact]
        public void TheModelTakesTheNameInTheSavedCultureAndTheCacheComesBackFromSaveAndLoad()
        {
            TestRegistry.Install(cultureCode: "de-DE");
            var app = new App(new string[0]);
            var items = InstanceList.Load("default").Instances.ToList();
            Assert.Equal(new[] { "Hafen", "Gipfel", "Seeufer" }, items.Select(i => new InstanceModel(i).Name));

            // Copy makes a new resource list for each item, so the cache does not share lists with
            // the loaded items.
            app.Settings.Source.InstancesCache = new List<InstanceItem>(items.Select(o => o.Copy()));
            app.Settings.Save();
            var cache = MainSettings.Load().Source.InstancesCache;
            Assert.Equal(new[] { "101 1 Hafen", "102 1 Gipfel", "103 2 Seeufer" },
                cache.Select(i => new InstanceModel(i)).Select(m => m.Id + " " + m.DomainId + " " + m.Name));
            // Describe covers every field and resource, so losing a culture or type id in the
            // round trip fails here.
            Assert.Equal(items.Select(Describe), cache.Select(Describe));
        }
    }
}
