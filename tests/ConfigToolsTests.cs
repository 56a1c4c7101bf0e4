/*
 * Exercises the server GUI view models, the visualizer configurator and the configuration wizard
 * service against a server folder the tests write config files into. Most tests follow one path:
 * they load the configs through a MainViewModel whose Refresh must succeed, edit them through view
 * model commands, save them, and then reload through a fresh MainViewModel to read what reached
 * the files. ConfigManager hands out the same config objects that the view model holds, so an edit
 * through one is seen through the other. The wizard test also writes uninstall entries to a
 * registry kept under a temporary path and removes them afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using ConfigurationWizard.Tools;
using LayoutGridViewModel = ConfigurationWizard.ViewModel.LayoutGridViewModel;
using Microsoft.Win32;
using ServerGUI.ViewModel;
using TorviVan;
using TorviVan.ConfigComponents;
using TorviVan.ConfigComponents.Rooms;
using TorviVan.Impl;
using VisualizerConfigurator.ViewModel;
using Xunit;

namespace Tests
{
    public class ConfigToolsTests
    {
        private static MainViewModel LoadedServerGui()
        {
            // Refresh reports loading failure as false, so a test stops at once if any config
            // fails to load.
            var main = new MainViewModel();
            Assert.True(main.Refresh());
            return main;
        }

        /// <summary>
        /// The window each tool's App starts (StartupUri "MainWindow.xaml") is stored under the
        /// name WPF looks it up by.
        /// </summary>
        [Theory]
        [InlineData("ServerGUI")]
        [InlineData("VisualizerConfigurator")]
        public void ToolsStoreTheirStartupWindowWhereTheirAppLooksForIt(string tool)
        {
            // WPF compiles XAML pages into "<assembly>.g.resources" under lowercase .baml names,
            // which is where StartupUri "MainWindow.xaml" is resolved.
            using (var reader = new ResourceReader(Assembly.Load(tool).GetManifestResourceStream(tool + ".g.resources")))
                Assert.Contains("mainwindow.baml", reader.Cast<DictionaryEntry>().Select(e => (string)e.Key));
        }

        [Fact]
        public void ServerGuiLoadsTheServerConfigsAndFailsWhenOneIsMissing()
        {
            using (var server = new ServerFolder())
            {
                var main = LoadedServerGui();
                // The loaded config is the very instance ConfigManager hands out.
                Assert.Same(ConfigManager.GetConfig<ServerRoomsConfig>(), main.ServerRoomsConfig);
                File.Delete(Path.Combine(server.Config, "security", "security.xml"));
                // With security.xml gone, a new view model's Refresh must fail.
                Assert.False(new MainViewModel().Refresh());
            }
        }

        [Fact]
        public void RoomListAddsAndRemovesRoomsWithTheirListEntries()
        {
            using (new ServerFolder())
            {
                var main = LoadedServerGui();
                // Declared as ModelBase because a ref argument must have exactly the parameter's
                // type.
                ModelBase rooms = main.ServerRoomsConfig.RoomsRoot;
                var viewModel = new RoomListViewModel(main.ServerRoomListConfig.RoomList, ref rooms);
                viewModel.AddRoomCommand.Execute(null);
                viewModel.RoomItems.Last().Id = "R2";
                viewModel.RoomItems.Last().Name = "Lab";
                viewModel.CurrentRoom = viewModel.RoomItems.First();
                // Removes the first room, leaving only the one added above.
                viewModel.RemoveRoomCommand.Execute(null);
                // Both configs must save, since a room lives in the rooms config and its entry in
                // the room list.
                Assert.True(main.ServerRoomsConfig.Save() && main.ServerRoomListConfig.Save());

                // A fresh view model rereads the files, so the saved state is what gets checked.
                main = LoadedServerGui();
                Assert.Equal(new[] { "R2:Lab" }, main.ServerRoomsConfig.RoomsRoot.RoomItems.Select(r => r.Id + ":" + r.Name));
                Assert.Equal(new[] { "R2:Lab" }, main.ServerRoomListConfig.RoomList.Children.Select(r => r.Id + ":" + r.Name));
            }
        }

        [Fact]
        public void RoomListRemovesAnEntryThatHasNoRoom()
        {
            using (var server = new ServerFolder())
            {
                // Adds a room-list entry R9 that has no room in the rooms config.
                server.Write("config/roomlist/room-list.xml", ServerFolder.RoomList.Replace("</room-list>",
                    "<room id=\"R9\" name=\"Old\" url=\"http://localhost:8080/old/\" repourl=\"http://localhost:8080/repo/\"/></room-list>"));
                var main = LoadedServerGui();
                ModelBase rooms = main.ServerRoomsConfig.RoomsRoot;
                var viewModel = new RoomListViewModel(main.ServerRoomListConfig.RoomList, ref rooms);
                viewModel.CurrentRoom = viewModel.RoomItems.Last();
                viewModel.RemoveRoomCommand.Execute(null);
                // Removing the orphan entry must leave R1 in both lists.
                Assert.Equal(new[] { "R1" }, viewModel.RoomItems.Select(r => r.Id));
                Assert.Equal(new[] { "R1" }, main.ServerRoomsConfig.RoomsRoot.RoomItems.Select(r => r.Id));
            }
        }

        [Fact]
        public void RepositoriesAreAddedAndRemoved()
        {
            using (new ServerFolder())
            {
                var repositories = LoadedServerGui().ServerRepositoriesConfig.Repositories;
                var viewModel = new RepositoriesViewModel(repositories);
                viewModel.AddRepoCommand.Execute(null);
                // The new repository starts with empty fields, so the list is invalid.
                Assert.False(repositories.IsAllChildrenValid);
                viewModel.CurrentRepository = viewModel.RepositoryItems[0];
                viewModel.RemoveRepoCommand.Execute(null);
                // The first repository was removed, so the one left is the new one with its empty
                // name.
                Assert.Equal(new[] { "" }, viewModel.RepositoryItems.Select(r => r.Name));
                // The XML node must match the list: one repository element.
                Assert.Single(repositories.Node.Elements("repository"));
            }
        }

        [Fact]
        public void RoomViewEditsDisplaysAndPermissionsFollowWhatItRemoves()
        {
            using (new ServerFolder())
            {
                var main = LoadedServerGui();
                var security = new SecurityViewModel(main.ServerSecuritysConfig.Securitys);
                security.AddUserCommand.Execute(null);
                security.CurrentUser = security.Users.Single();
                security.AddAccessCommand.Execute(null);
                // A second add creates no second permission, as Single below requires.
                security.AddAccessCommand.Execute(null);
                var permission = security.Permissions.Single();
                // The new permission points at display 1, subregion Left.
                Assert.Equal("1/Left", permission.DisplayId + "/" + permission.SubregionId);

                var room = new RoomViewModel(main.ServerRoomsConfig.RoomsRoot.RoomItems.Single());
                room.CurrentDisplay = room.Displays.Single();
                room.CurrentSubregion = room.Subregions.Single();
                room.RemoveSubregionCommand.Execute(null);
                // Removing the subregion clears it in the permission, which itself remains.
                Assert.Equal("", permission.SubregionId);
                room.RemoveDisplayCommand.Execute(null);
                // Removing the display removes the permission as well.
                Assert.Empty(security.CurrentUser.Permissions);

                room.AddDisplayCommand.Execute(null);
                room.AddMatrixInputCommand.Execute(null);
                room.CurrentDisplay = room.Displays.Single();
                room.AddSubregionCommand.Execute(null);
                room.AddControllerInputCommand.Execute(null);
                // The new display, input, subregion and controller input have no ids yet, so the
                // rooms are invalid until these are set.
                Assert.False(main.ServerRoomsConfig.RoomsRoot.IsAllChildrenValid);
                room.CurrentDisplay.Id = "5";
                var input = room.MatrixInputs.Last();
                input.Id = input.MatrixId = "2";
                input.Name = "In2";
                var controllerInput = (ControllerInput)room.CurrentDisplay.ControllerInputs.Children.Single();
                controllerInput.Id = controllerInput.MatrixId = controllerInput.MatrixOutputId = "1";
                Assert.True(main.ServerRoomsConfig.RoomsRoot.IsAllChildrenValid);
                Assert.True(main.ServerRoomsConfig.Save());

                // The reloaded config must hold the edited display with its one subregion and one
                // controller input.
                var display = LoadedServerGui().ServerRoomsConfig.GetDisplays().Single();
                Assert.Equal("5", display.Id);
                Assert.Single(display.Subregions);
                Assert.Single(display.ControllerInputs.Children);
            }
        }

        [Fact]
        public void ExportedPackageImportsIntoTheLiveConfigs()
        {
            using (var server = new ServerFolder())
            {
                var main = LoadedServerGui();
                var viewModel = new ImportExportViewModel(new ConfigsContainer(main.ServerRoomsConfig, main.ServerRoomListConfig,
                    main.ServerRepositoriesConfig, main.ServerSecuritysConfig));
                var package = Path.Combine(server.Root, "all.conf");
                Assert.True(viewModel.Export(package));
                // Empties the repositories file, so the import below must bring the repository
                // back from the package.
                server.Write("config/repositories/repositories.xml", "<repositories/>");

                main.SetConfigs(viewModel.Import(package));
                // Importing leaves no temp_ folder behind.
                Assert.False(Directory.Exists(Path.Combine(server.Config, "temp_")));
                // Importing replaces the config in ConfigManager too, not only in the view model.
                Assert.Same(ConfigManager.GetConfig<ServerRepositoriesConfig>(), main.ServerRepositoriesConfig);
                Assert.Equal("Repo", main.ServerRepositoriesConfig.Repositories.Children.Single().Name);
                Assert.True(main.ServerRepositoriesConfig.Save());
                Assert.Contains("Repo", server.Read("config/repositories/repositories.xml"));

                // A later export writes the imported configs, and fails when a config is not saved.
                main.ServerRepositoriesConfig.Repositories.Children.Single().Name = "Two";
                Assert.True(viewModel.Export(package));
                // Reading the package again shows the renamed repository.
                Assert.Equal("Two", ((ServerRepositoriesConfig)viewModel.Import(package).ServerRepositoriesConfig).Repositories.Children.Single().Name);
                // A fresh ServerRoomsConfig that has not been loaded makes the export fail.
                Assert.False(new ImportExportViewModel(new ConfigsContainer(new ServerRoomsConfig(), main.ServerRoomListConfig,
                    main.ServerRepositoriesConfig, main.ServerSecuritysConfig)).Export(package));
            }
        }

        [Fact]
        public void VisualizerConfiguratorEditsInputsAndSavesOnlyAValidConfiguration()
        {
            using (var server = new ServerFolder())
            {
                var config = new VisualizerConfig();
                // Initialize loads Configuration.xml from the server folder.
                Assert.True(config.Initialize());
                var viewModel = new VisualizerViewModel(config.Configuration);
                viewModel.AddInput();
                // After AddInput there are three inputs numbered 1 to 3.
                Assert.Equal(new[] { 1, 2, 3 }, viewModel.Inputs.Select(i => i.id));
                viewModel.CurrentInput = viewModel.Inputs.First();
                viewModel.DeleteCurrentInput();
                viewModel.Configuration.Server = "no server";
                viewModel.ScreenCapture.Quality = "101";
                // Each of the two bad values makes the configuration invalid on its own, so it
                // only turns valid once both are corrected.
                Assert.False(config.Configuration.IsValidAndChildrenValid);
                viewModel.Configuration.Server = "http://localhost:9000/torralix/";
                Assert.False(config.Configuration.IsValidAndChildrenValid);
                viewModel.ScreenCapture.Quality = "90";
                Assert.True(config.Configuration.IsValidAndChildrenValid);
                Assert.True(config.Save());

                var reloaded = new VisualizerConfig();
                Assert.True(reloaded.Initialize());
                // Ids are not renumbered after a delete: 2 and 3 remain.
                Assert.Equal(new[] { 2, 3 }, new VisualizerViewModel(reloaded.Configuration).Inputs.Select(i => i.id));
                Assert.Equal("http://localhost:9000/torralix/", reloaded.Configuration.Server);

                // Without a Web section the cache can still be cleaned.
                server.Write("config/Configuration.xml", ServerFolder.Visualizer.Replace("<Web/>", ""));
                Assert.True(reloaded.Initialize());
                Assert.True(new VisualizerViewModel(reloaded.Configuration).Web.CanCleanCache());
            }
        }

        [Fact]
        public void LayoutGridMarksTheLinesBetweenCubes()
        {
            var grid = new LayoutGridViewModel { ColumnsCount = 3, RowsCount = 2, FrequencyGridCount = 2 };
            Assert.Equal(new[] { "1", "2M", "3", "4M", "5" }, grid.Columns.Select(l => l.Index + (l.IsMainLine ? "M" : "")));
            Assert.Equal(new[] { "1", "2M", "3" }, grid.Rows.Select(l => l.Index + (l.IsMainLine ? "M" : "")));
        }

        [Fact]
        public void WizardWritesLicenceAddressesLayoutAndLanguageIntoTheInstalledConfigs()
        {
            const string uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Quavezo Quavezo ";
            using (var server = new ServerFolder())
            {
                // Without a repository address the wizard leaves the content folder on the first drive alone.
                server.Write("config/roomlist/room-list.xml", ServerFolder.RoomList.Replace(" repourl=\"http://localhost:8080/repo/\"", ""));
                server.Write("tomcat/webapps/quavezo/Captions-en.xml", "<captions name=\"English\"/>");
                // captions.js loads a captions file that the language choice must replace.
                server.Write("tomcat/webapps/quavezo/captions.js", "load(\"Captions-xx.xml\");");
                // Mono keeps its emulated registry under the folder this variable names, so the
                // keys below go into a temporary folder.
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "registry"));
                using (var key = Registry.LocalMachine.CreateSubKey(uninstall + "Server 2.0"))
                    key.SetValue("InstallLocation", "\"" + server.Root + "\"");
                using (var key = Registry.LocalMachine.CreateSubKey(uninstall + "Visualizer 2.0"))
                    key.SetValue("InstallLocation", server.Config);
                try
                {
                    Assert.Equal("KEY", ConfigurationService.ReadLicense());
                    ConfigurationService.WriteLicense("NEWKEY");
                    ConfigurationService.WriteServerIp("10.1.2.3");
                    ConfigurationService.WriteVisualizerIp("10.1.2.3");
                    ConfigurationService.WriteCubesLayout("4x3");
                    ConfigurationService.WriteGridSpacing("5");
                    var language = ConfigurationService.GetLanguageInfo();
                    // The only captions file, Captions-en.xml, offers the one language.
                    language.SelectedLanguage = language.AvaliableLanguages.Single();
                    ConfigurationService.SaveLanguage(language);

                    Assert.Equal("10.1.2.3", ConfigurationService.ReadServerIp());
                    Assert.Equal("4x3", ConfigurationService.ReadCubesLayout());
                    Assert.Equal("5", ConfigurationService.ReadGridSpacing());
                    var visualizer = new VisualizerConfig();
                    Assert.True(visualizer.Initialize());
                    Assert.Contains("license=\"NEWKEY\"", server.Read("config/roomlist/room-list.xml"));
                    // The room URL now uses the new address with port 8080.
                    Assert.Contains("url=\"http://10.1.2.3:8080/polywall/\"", server.Read("config/roomlist/room-list.xml"));
                    Assert.Equal("http://10.1.2.3:8080/torralix/", visualizer.Configuration.Server);
                    // captions.js now loads the chosen language's file.
                    Assert.Equal("load(\"Captions-en.xml\");", server.Read("tomcat/webapps/quavezo/captions.js"));
                }
                finally
                {
                    // The uninstall keys are removed even when an assertion fails.
                    Registry.LocalMachine.DeleteSubKeyTree(uninstall + "Server 2.0");
                    Registry.LocalMachine.DeleteSubKeyTree(uninstall + "Visualizer 2.0");
                }
            }
        }
    }
}
