using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using Jp.Co.Telleza.BuildLMService;
using Jp.Co.Telleza.BuildLMService.Controllers;
using Jp.Co.Telleza.BuildLMService.Model;
using Jp.Co.Telleza.BuildLMService.Util;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace BuildLMService.Tests
{
    // The service as Program builds it, with the rpm stand-in on PATH. Its tool folder: one of the
    // tests' own holding one base model (route tests), or BuildLM's build output (POST test).
    public class ServiceFixture : IDisposable
    {
        public static readonly string RepoDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));
        public string ToolDir { get; } = Directory.CreateTempSubdirectory("lmtool").FullName;
        public WebApplicationFactory<Startup> Factory { get; }

        public ServiceFixture()
        {
            File.WriteAllText(Path.Join(ToolDir, "BuildLM"), "");
            ServiceTests.PlaceModel(Path.Join(ToolDir, "data", "ja"), "base1");
            Environment.SetEnvironmentVariable("PATH", Path.Join(RepoDir, "stubs", "rpm") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Factory = new WebApplicationFactory<Startup>();
        }

        public void Dispose()
        {
            Factory.Dispose();
            Directory.Delete(ToolDir, true);
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }

    public abstract class ServiceTests : IDisposable
    {
        public static readonly string Root = "/" + typeof(BuildLMController).GetCustomAttribute<RouteAttribute>().Template;
        protected readonly string Container = "test" + Guid.NewGuid().ToString("N");
        protected readonly HttpClient Client;
        protected string CustomDir => LMPath.CustomModelDir(Container);
        protected string InstallDir => LMPath.InstallModelDir(Container);

        protected ServiceTests(ServiceFixture fixture) => Client = fixture.Factory.CreateClient();

        public void Dispose()
        {
            foreach (var dir in new[] { CustomDir, InstallDir })
                if (Directory.Exists(Path.GetDirectoryName(dir))) Directory.Delete(Path.GetDirectoryName(dir), true);
        }

        // A model as the service keeps it: name.json beside the folder name/ with am, conf and wfst.
        public static void PlaceModel(string dir, string name)
        {
            foreach (var sub in new[] { "am", "conf", "wfst" })
            {
                Directory.CreateDirectory(Path.Join(dir, name, sub));
                File.WriteAllText(Path.Join(dir, name, sub, "data.txt"), sub);
            }
            File.WriteAllText(Path.Join(dir, name + ".json"), "{\"name\":\"" + name + "\"}");
        }

        protected async Task<ModelStatus> Status(string model) =>
            await Client.GetFromJsonAsync<ModelStatus>($"{Root}/{Container}/{model}/Status");
    }

    [Collection("service")]
    public class BuildLMControllerTests : ServiceTests
    {
        public BuildLMControllerTests(ServiceFixture fixture) : base(fixture) => Environment.SetEnvironmentVariable("LMBUILDTOOL_DIR", fixture.ToolDir);

        [Fact]
        public async Task GetListsBaseAndCustomModels()
        {
            PlaceModel(CustomDir, "custom1");
            var models = await Client.GetFromJsonAsync<List<AvailableModel>>($"{Root}/{Container}");
            Assert.Equal(new[] { "base1", "custom1" }, models.Select(m => m.Name));
        }

        [Fact]
        public async Task GetInstalledListsInstalledModels()
        {
            PlaceModel(InstallDir, "inst1");
            var models = await Client.GetFromJsonAsync<List<AvailableModel>>($"{Root}/{Container}/Installed");
            Assert.Equal(Path.Join(InstallDir, "inst1"), Assert.Single(models).Path);
        }

        [Fact]
        public async Task StatusFollowsJsonAndStatusFile()
        {
            PlaceModel(CustomDir, "done");
            File.WriteAllText(Path.Join(CustomDir, "running.status"), "42");
            File.WriteAllText(Path.Join(CustomDir, "failed.status"), "-1");

            Assert.Equal("available", (await Status("base1")).Status);
            Assert.Equal(100, (await Status("done")).Progress);
            var running = await Status("running");
            Assert.Equal(("building", 42, false), (running.Status, running.Progress, running.Available));
            Assert.Equal("error", (await Status("failed")).Status);
            Assert.Equal("not available", (await Status("none")).Status);
        }

        [Fact]
        public async Task PostRefusesBadNameBaseNameAndMissingBase()
        {
            async Task<HttpStatusCode> Post(string baseModel, string newModel)
            {
                using var form = new MultipartFormDataContent
                {
                    { new StringContent(baseModel), "BaseLanguageModel" },
                    { new StringContent(newModel), "NewLanguageModel" },
                    { new ByteArrayContent("東京 トーキョー\n"u8.ToArray()), "Dictionary", "dictionary.txt" }
                };
                return (await Client.PostAsync($"{Root}/{Container}", form)).StatusCode;
            }

            Assert.Equal(HttpStatusCode.BadRequest, await Post("base1", ".."));
            Assert.Equal(HttpStatusCode.Forbidden, await Post("base1", "base1"));
            Assert.Equal(HttpStatusCode.InternalServerError, await Post("nobase", "new1"));
            Assert.False(File.Exists(Path.Join(CustomDir, "new1.status")));
        }

        [Fact]
        public async Task PutInstallsModel()
        {
            PlaceModel(CustomDir, "custom1");
            Assert.Equal(HttpStatusCode.OK, (await Client.PutAsync($"{Root}/{Container}/custom1", null)).StatusCode);
            Assert.True(File.Exists(Path.Join(InstallDir, "custom1.json")));
            Assert.Equal("wfst", File.ReadAllText(Path.Join(InstallDir, "custom1", "wfst", "data.txt")));
        }

        [Fact]
        public async Task DeleteRemovesCustomModelButNotBaseModel()
        {
            PlaceModel(CustomDir, "custom1");
            File.WriteAllText(Path.Join(CustomDir, "custom1.status"), "100");
            File.WriteAllText(Path.Join(CustomDir, "failed1.status"), "-1");
            Assert.Equal(HttpStatusCode.OK, (await Client.DeleteAsync($"{Root}/{Container}/custom1")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await Client.DeleteAsync($"{Root}/{Container}/failed1")).StatusCode);
            Assert.Empty(Directory.EnumerateFileSystemEntries(CustomDir));
            Assert.Equal(HttpStatusCode.Forbidden, (await Client.DeleteAsync($"{Root}/{Container}/base1")).StatusCode);
        }

        [Fact]
        public async Task DeleteInstalledRemovesInstalledModel()
        {
            PlaceModel(InstallDir, "inst1");
            Assert.Equal(HttpStatusCode.OK, (await Client.DeleteAsync($"{Root}/{Container}/inst1/Installed")).StatusCode);
            Assert.Empty(Directory.EnumerateFileSystemEntries(InstallDir));
        }
    }

    // POST runs BuildLM.sh, BuildLM.dll of BuildLM's build output, on BuildLM's stand-in base model
    // placed as a model of the container.
    [Collection("service")]
    public class PostTests : ServiceTests
    {
        public PostTests(ServiceFixture fixture) : base(fixture) => Environment.SetEnvironmentVariable("LMBUILDTOOL_DIR", null);

        [Fact]
        public async Task PostBuildsModelThatPutInstalls()
        {
            FileUtil.CopyDirectory(Directory.GetDirectories(Path.Join(ServiceFixture.RepoDir, "stubs", "basemodel")).Single(), Path.Join(CustomDir, "base0"));
            File.WriteAllText(Path.Join(CustomDir, "base0.json"), "{}");
            using var form = new MultipartFormDataContent
            {
                { new StringContent("base0"), "BaseLanguageModel" },
                { new StringContent("new1"), "NewLanguageModel" },
                { new ByteArrayContent("東京 トーキョー\n大阪 オーサカ\n"u8.ToArray()), "Dictionary", "dictionary.txt" }
            };
            Assert.Equal(HttpStatusCode.OK, (await Client.PostAsync($"{Root}/{Container}", form)).StatusCode);

            var status = await Status("new1");
            for (var i = 0; i < 120 && status.Status is "building" or "not available"; i++, status = await Status("new1"))
                await Task.Delay(500);
            Assert.Equal("available", status.Status);
            Assert.True(File.Exists(Path.Join(CustomDir, "new1", "wfst", "HCLG.fst")));
            Assert.Equal(HttpStatusCode.OK, (await Client.PutAsync($"{Root}/{Container}/new1", null)).StatusCode);
        }

        [Fact]
        public async Task PutInstallsToolBaseModel()
        {
            Assert.Equal(HttpStatusCode.OK, (await Client.PutAsync($"{Root}/{Container}/ja_telleza_draviria", null)).StatusCode);
            Assert.True(File.Exists(Path.Join(InstallDir, "ja_telleza_draviria", "wfst", "HCLG.fst")));
        }
    }
}
