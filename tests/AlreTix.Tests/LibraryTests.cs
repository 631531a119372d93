/*
 * Checks add-in library code against a Revit session built from JSON. It covers reading and
 * rewriting a shared parameter file, binding a shared URL parameter to a category's types, and
 * mapping catalogue variable types to Revit parameter types. It also covers picking product links
 * from type parameters and keeping cloud records in extensible storage. Each test opens its own
 * project with RevitSession.Open, and the ones that change a document do so inside a transaction.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using TaltaTor;
using TaltaTor.BrowseContent;
using TaltaTor.Library;
using TaltaTor.Library.Models;
using TaltaTor.Models;
using Xunit;

namespace AlreTix.Tests
{
    /// <summary>The library calls other add-in code uses, and the element rules the jobs rest on.</summary>
    public class LibraryTests
    {
        /// <summary>
        /// The parameter's GUID goes both into the file and into UpdateDefinition, and the
        /// rewritten line must keep it.
        /// </summary>
        private const string WeightGuid = "b1a40000-0000-4000-8000-000000000006";

        [Fact]
        public void SharedParametersModelFindsListsAndRewritesDefinitions()
        {
            var data = RevitSession.Open("{}");
            var file = Path.Combine(RevitSession.TempFolder(), "shared.txt");
            // A shared parameter file in Revit's tab-separated layout: two GROUP lines with ids 1
            // and 3, and one PARAM line under group 3.
            File.WriteAllLines(file, new[] { "# shared", "GROUP\t1\tTaltaTorAWS", "GROUP\t3\tData", "PARAM\t" + WeightGuid + "\tWeight kg\tNUMBER\t3\t1" });
            // Revit reads shared definitions from the application's file setting, so this decides
            // what the model opens.
            RevitSession.App.SharedParametersFilename = file;
            var model = new SharedParametersModel(data.Application);

            // Exists matches the name within the named group: Weight kg is found in Data but not
            // in the other group.
            Assert.True(model.Exists("Weight kg", "Data", out DefinitionGroup group, out Definition definition));
            Assert.Equal("Data", group.Name);
            Assert.False(model.Exists("Weight kg", "TaltaTorAWS", out group, out definition));
            // Groups come back in the order of their lines in the file.
            Assert.Equal(new[] { "TaltaTorAWS", "Data" }, model.GetGroups());

            // Renames the parameter while keeping its GUID and group. The false argument shows up
            // as the trailing 0 of the rewritten line, and ReloadFile rereads the file so Exists
            // sees the new name.
            model.UpdateDefinition("Data", "Weight kg", "Data", WeightGuid, "Weight", "NUMBER", false);
            model.ReloadFile();

            // Revit's own line: an empty data category, then the group's id from its GROUP line.
            Assert.Equal("PARAM\t" + WeightGuid + "\tWeight\tNUMBER\t\t3\t0", File.ReadAllLines(file).Last());
            Assert.True(model.Exists("Weight"));
        }

        [Fact]
        public void ParameterUtilsBindsASharedParameterToTheTypesOfACategoryAndSetsIt()
        {
            // Walls with type 20 and an instance 21, and floors with type 30.
            var data = RevitSession.Open(@"{ ""Families"": [
  { ""Name"": ""Basic Wall"", ""System"": true, ""Category"": ""OST_Walls"", ""Parameters"": [ { ""Name"": ""Width"", ""Type"": ""Length"", ""Group"": ""PG_GEOMETRY"" } ],
    ""Types"": [ { ""Id"": 20, ""Name"": ""Generic 200"" } ] },
  { ""Name"": ""Floor"", ""System"": true, ""Category"": ""OST_Floors"", ""Types"": [ { ""Id"": 30, ""Name"": ""Generic 300"" } ] } ],
  ""Instances"": [ { ""Id"": 21, ""Type"": 20 } ] }");
            var doc = data.Application.ActiveUIDocument.Document;
            // Points shared parameters at the temp shared.txt, where CreateParameter keeps its
            // definition.
            RevitSession.App.SharedParametersFilename = Path.Combine(RevitSession.TempFolder(), "shared.txt");
            Parameter datasheet;
            using (var transaction = new Transaction(doc, "bind"))
            {
                transaction.Start();
                // The same Datasheet definition is bound for two categories, and both calls must
                // return true.
                Assert.True(ParameterUtils.CreateParameter(data.Application, Model(BuiltInCategory.OST_Walls), false));
                Assert.True(ParameterUtils.CreateParameter(data.Application, Model(BuiltInCategory.OST_Floors), false));
                // The binding reaches the wall type, which now has a Datasheet parameter.
                datasheet = doc.GetElement(new ElementId(20)).LookupParameter("Datasheet");
                Assert.True(datasheet.SetParameter("www.taltator.com/docs/wall.pdf"));
                // Text into the Length parameter Width is refused with false rather than an
                // exception.
                Assert.False(doc.GetElement(new ElementId(20)).LookupParameter("Width").SetParameter("wide"));
                transaction.Commit();
            }

            Assert.Equal("https://www.taltator.com/docs/wall.pdf", datasheet.AsString());
            Assert.NotNull(doc.GetElement(new ElementId(30)).LookupParameter("Datasheet"));
            // Instance 21 has no Datasheet, as the binding is on types only.
            Assert.Null(doc.GetElement(new ElementId(21)).LookupParameter("Datasheet"));
        }

        [Fact]
        public void ParameterTypesAndProductLinksFollowTheCatalogueRules()
        {
            // A Url modifier gives URL with or without a variable type, in either letter case.
            // Boolean maps to YesNo and Decimal to Number. An unmapped type such as Date falls
            // back to Text.
            Assert.Equal(ParameterType.URL, ACHelper.GetParameterType(new ACParameter { VariableType = "String", Modifier = "Url" }));
            Assert.Equal(ParameterType.URL, ACHelper.GetParameterType(new ACParameter { Modifier = "url" }));
            Assert.Equal(ParameterType.YesNo, ACHelper.GetParameterType(new ACParameter { VariableType = "boolean" }));
            Assert.Equal(ParameterType.Number, ACHelper.GetParameterType(new ACParameter { VariableType = "Decimal" }));
            Assert.Equal(ParameterType.Text, ACHelper.GetParameterType(new ACParameter { VariableType = "Date" }));

            // One chair family with three types whose two URL parameters point at different
            // places.
            var doc = RevitSession.Open(@"{ ""Families"": [ { ""Id"": 10, ""Name"": ""Chair"", ""Category"": ""OST_Furniture"", ""Parameters"": [
    { ""Name"": ""FAMILY_CONTENT_URL"", ""Type"": ""URL"", ""Group"": ""PG_IDENTITY_DATA"" }, { ""Name"": ""Product data url"", ""Type"": ""URL"", ""Group"": ""PG_IDENTITY_DATA"" } ],
  ""Types"": [ { ""Id"": 11, ""Name"": ""A"", ""Values"": { ""FAMILY_CONTENT_URL"": ""https://www.taltator.com/products/tt-chair"", ""Product data url"": ""https://www.taltator.com/x"" } },
    { ""Id"": 12, ""Name"": ""B"", ""Values"": { ""FAMILY_CONTENT_URL"": ""https://example.com/chair"", ""Product data url"": ""http://www.taltator.com/products/tt-table"" } },
    { ""Id"": 13, ""Name"": ""C"", ""Values"": { ""FAMILY_CONTENT_URL"": ""https://example.com/chair"", ""Product data url"": ""https://example.com/data"" } } ] } ] }")
                .Application.ActiveUIDocument.Document;

            // FAMILY_CONTENT_URL is taken when it is a product page, returned without its scheme.
            Assert.Equal("www.taltator.com/products/tt-chair", ACHelper.GetProductUrl(doc.GetElement(new ElementId(11))));
            // Otherwise Product data url is used when it is a product page, with http stripped as
            // well as https.
            Assert.Equal("www.taltator.com/products/tt-table", ACHelper.GetProductUrl(doc.GetElement(new ElementId(12))));
            // When neither parameter holds a product page, the result is null.
            Assert.Null(ACHelper.GetProductUrl(doc.GetElement(new ElementId(13))));
        }

        [Fact]
        public void ACBOPCSchemaManagerKeepsTheCloudsOfAnElement()
        {
            var doc = RevitSession.Open(@"{ ""Families"": [ { ""Name"": ""Basic Wall"", ""System"": true, ""Category"": ""OST_Walls"",
  ""Types"": [ { ""Id"": 20, ""Name"": ""Generic 200"" } ] } ], ""Instances"": [ { ""Id"": 21, ""Type"": 20 } ] }").Application.ActiveUIDocument.Document;
            var wall = doc.GetElement(new ElementId(21));
            var manager = new ACBOPCSchemaManager();
            // An element with no stored clouds gives null, not an empty list.
            Assert.Null(manager.getBOPCClouds(wall));

            var clouds = new ACBOPCClouds();
            clouds.Items.Add(new ACBOPCCloud { Name = "Acoustics", CloudId = 101, IsLinked = true, EditionNumber = 2 });
            using (var transaction = new Transaction(doc, "store"))
            {
                transaction.Start();
                // Writes the clouds inside the open transaction, since Revit changes entities only
                // within one.
                manager.setBOPCInfoList(wall, clouds);
                // Another application's entity with a number field: the listing gives string fields only.
                var counter = new Autodesk.Revit.DB.ExtensibleStorage.SchemaBuilder(System.Guid.NewGuid());
                counter.AddSimpleField("Count", typeof(int));
                var entity = new Autodesk.Revit.DB.ExtensibleStorage.Entity(counter.Finish());
                entity.Set(entity.Schema.GetField("Count"), 3);
                wall.SetEntity(entity);
                transaction.Commit();
            }

            var cloud = manager.getBOPCClouds(wall).Items.Single();
            // The wall lists a single item even though it holds two entities, and its type lists
            // none.
            Assert.Single(ExtensibleStorageUtils.GetDataFromElement(wall));
            Assert.Empty(ExtensibleStorageUtils.GetDataFromElement(doc.GetElement(new ElementId(20))));
            // All four cloud fields come back unchanged from storage.
            Assert.Equal(new object[] { "Acoustics", 101, true, 2 }, new object[] { cloud.Name, cloud.CloudId, cloud.IsLinked, cloud.EditionNumber });
        }

        private static BoParameterModel Model(BuiltInCategory p_category)
        {
            // One Datasheet URL definition for any category, so both CreateParameter calls share
            // the same name and group.
            return new BoParameterModel("Datasheet", "TaltaTorAWS", ParameterType.URL, p_category, BuiltInParameterGroup.PG_DATA, true, false);
        }
    }
}
