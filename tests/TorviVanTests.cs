/*
 * Tests the server configuration classes against the files a ServerFolder writes. Configs are
 * loaded with Initialize, their models edited, validation checked through IsAllChildrenValid and
 * the per-field error indexers, and the results saved or reloaded to see what reached disk. Other
 * tests cover the tomcat files TuneTomcat writes, how the config store replaces configs, the
 * default visualizer configuration, the web UI language switch, the browser cache cleaner, and the
 * licence values without a key. Each test that touches config files opens its own ServerFolder, so
 * it leaves no files or directory change behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ServerGUI.ViewModel;
using TorviVan;
using TorviVan.ConfigComponents.Repositories;
using TorviVan.ConfigComponents.RoomList;
using TorviVan.ConfigComponents.Rooms;
using TorviVan.Impl;
using TorviVan.Language;
using TorviVan.Tools;
using Xunit;

namespace Tests
{
    public class TorviVanTests
    {
        [Fact]
        public void ServerConfigsLoadValidateEditAndSaveWhereTheServerReadsThem()
        {
            using (var server = new ServerFolder())
            {
                var rooms = new ServerRoomsConfig();
                var roomList = new ServerRoomListConfig();
                var repositories = new ServerRepositoriesConfig();
                var security = new ServerSecuritysConfig();
                // All four must load from the ServerFolder files before any model is read.
                Assert.True(rooms.Initialize() && roomList.Initialize() && repositories.Initialize() && security.Initialize());
                Assert.True(rooms.RoomsRoot.IsAllChildrenValid && roomList.RoomList.IsAllChildrenValid);

                // AddNewDisplay adds to the only room; id 2 avoids clashing with display 1.
                rooms.RoomsRoot.RoomItems.Single().AddNewDisplay().Id = "2";
                var item = roomList.RoomList.CreateRoomListItem();
                item.Id = "R2";
                item.Url = "http://localhost:8080/r2/";
                repositories.Repositories.CreateRepo();
                // The new repository is taken as the last child.
                var repository = (Repository)repositories.Repositories.Children.Last();
                repository.Name = "Two";
                repository.Url = "http://localhost/two/";
                // The new user lands last in Users, which is where its name and password are set
                // below.
                security.Securitys.CreateUser(security.Securitys.Users, true);
                security.Securitys.Users.Last().Name = "anna";
                security.Securitys.Users.Last().Password = "secret1";
                Assert.True(rooms.RoomsRoot.IsAllChildrenValid && roomList.RoomList.IsAllChildrenValid
                    && repositories.Repositories.IsAllChildrenValid && security.Securitys.IsAllChildrenValid);
                Assert.True(rooms.Save() && roomList.Save() && repositories.Save() && security.Save());

                // Fresh instances see only what Save wrote to disk, not the edited objects.
                rooms = new ServerRoomsConfig();
                roomList = new ServerRoomListConfig();
                repositories = new ServerRepositoriesConfig();
                security = new ServerSecuritysConfig();
                Assert.True(rooms.Initialize() && roomList.Initialize() && repositories.Initialize() && security.Initialize());
                Assert.Equal(new[] { "1", "2" }, rooms.GetDisplays().Select(d => d.Id));
                Assert.Equal(new[] { "R1", "R2" }, roomList.RoomList.Children.Select(r => r.Id));
                Assert.Equal(new[] { "Repo", "Two" }, repositories.Repositories.Children.Select(r => r.Name));
                Assert.Equal("secret1", security.Securitys.Users.Single(u => u.Name == "anna").Password);
                // The password reads back as secret1, yet that text never appears in security.xml,
                // so it is stored in some other form.
                Assert.DoesNotContain("secret1", server.Read("config/security/security.xml"));
                // Loading gave the first display the controller-inputs element it lacked.
                Assert.Contains("<controller-inputs />", server.Read("config/rooms/rooms.xml"));
            }
        }

        [Fact]
        public void ValidationRejectsDuplicateIdsAndBadValues()
        {
            using (new ServerFolder())
            {
                var rooms = new ServerRoomsConfig();
                var roomList = new ServerRoomListConfig();
                var security = new ServerSecuritysConfig();
                Assert.True(rooms.Initialize() && roomList.Initialize() && security.Initialize());
                var room = rooms.RoomsRoot.RoomItems.Single();

                var display = room.AddNewDisplay();
                display.Id = "1";
                // The indexer takes a property name and returns that field's error text, or null
                // once the value is valid. Id 1 repeats the display already in rooms.xml.
                Assert.Equal("Id must be unique and not empty", display["Id"]);
                Assert.False(rooms.RoomsRoot.IsAllChildrenValid);
                display.Id = "x";
                // The id x is unique, so the message turns to the digits rule.
                Assert.Equal("Display Id must contain only numbers, e.g. \"123\"", display["Id"]);
                display.Id = "2";
                Assert.Null(display["Id"]);
                Assert.True(rooms.RoomsRoot.IsAllChildrenValid);

                var ip = room.Children.OfType<EquipmentController>().Single().Parameters.Cast<Parameter>().Single(p => p.Name == "ip-address");
                // 300 is out of range for an IPv4 octet, which runs from 0 to 255.
                ip.Value = "300.1.1.1";
                Assert.False(rooms.RoomsRoot.IsAllChildrenValid);
                ip.Value = "10.0.0.1";
                Assert.True(rooms.RoomsRoot.IsAllChildrenValid);

                // A matrix or controller input's duplicate id or non-numeric matrix id, once its
                // field shows an error, makes the rooms invalid.
                var input = room.CreateMatrixInput();
                // Id 1 repeats the id of In1 from rooms.xml.
                input.Id = input.MatrixId = "1";
                input.Name = "In2";
                Assert.Equal("Id must be unique and not empty", input["Id"]);
                Assert.False(rooms.RoomsRoot.IsAllChildrenValid);
                input.Id = "2";
                Assert.Null(input["Id"]);
                // With the id fixed, a non-numeric matrix id alone makes the rooms invalid again.
                input.MatrixId = "x";
                Assert.NotNull(input["MatrixId"]);
                Assert.False(rooms.RoomsRoot.IsAllChildrenValid);
                input.MatrixId = "2";
                // Two controller inputs on the new display, both with every id set to 1, so their
                // ids clash.
                display.AddControllerInput();
                display.AddControllerInput();
                var controllerInputs = display.ControllerInputs.Children.Cast<ControllerInput>().ToArray();
                foreach (var controllerInput in controllerInputs)
                    controllerInput.Id = controllerInput.MatrixId = controllerInput.MatrixOutputId = "1";
                Assert.Equal("Id must be unique and not empty", controllerInputs[0]["Id"]);
                Assert.False(rooms.RoomsRoot.IsAllChildrenValid);
                controllerInputs[1].Id = "2";
                Assert.Null(controllerInputs[1]["Id"]);
                controllerInputs[1].MatrixId = "x";
                Assert.Equal("Enter a positive number, e.g. 100", controllerInputs[1]["MatrixId"]);
                // Both now share matrix and output ids of 1 with distinct ids, and the rooms are
                // valid again.
                controllerInputs[1].MatrixId = "1";
                Assert.True(rooms.RoomsRoot.IsAllChildrenValid);

                var item = roomList.RoomList.CreateRoomListItem();
                // R1 is already the room list's only room.
                item.Id = "R1";
                item.Url = "http://localhost/r/";
                Assert.NotNull(item["Id"]);
                Assert.False(roomList.RoomList.IsAllChildrenValid);

                var users = security.Securitys;
                users.CreateUser(users.Users, true);
                users.CreateUser(users.Users, true);
                users.Users[0].Name = users.Users[1].Name = "bob";
                users.Users[0].Password = users.Users[1].Password = "pw1";
                Assert.Equal("Name must be unique and not empty", users.Users[0]["Name"]);
                Assert.False(users.IsAllChildrenValid);
                users.Users[1].Name = "eve";
                // The name is now unique, but a password with a space is refused, which makes the
                // user invalid.
                users.Users[1].Password = "pw 1";
                Assert.Null(users.Users[1]["Name"]);
                Assert.NotNull(users.Users[1]["Password"]);
                Assert.False(users.Users[1].IsValid);
            }
        }

        [Fact]
        public void LoadingFailsOnUnknownParametersAndAMissingLicence()
        {
            using (var server = new ServerFolder())
            {
                // The display now carries a parameter named colour, which loading rejects.
                server.Write("config/rooms/rooms.xml", ServerFolder.Rooms.Replace("name=\"size\"", "name=\"colour\""));
                // The root element stays, but without its license attribute.
                server.Write("config/roomlist/room-list.xml", ServerFolder.RoomList.Replace("license=\"KEY\"", ""));
                Assert.False(new ServerRoomsConfig().Initialize());
                Assert.False(new ServerRoomListConfig().Initialize());
            }
        }

        [Fact]
        public void TuneTomcatWritesUsersRealmHttpsAndTheDesignerConstraint()
        {
            using (var server = new ServerFolder())
            {
                // Each tomcat file carries the two <!--!--> markers that TuneTomcat writes at.
                server.Write("tomcat/conf/tomcat-users.xml", "<tomcat-users>\n<!--!-->\n<!--!-->\n</tomcat-users>");
                server.Write("tomcat/conf/server.xml", "<Server>\n<Connector port=\"8443\" sep1=\"\"\nsep2=\"\" />\n<!--!-->\n<!--!-->\n</Server>");
                server.Write("tomcat/webapps/polywall/WEB-INF/web.xml", "<web-app>\n<!--!-->\n<!--!-->\n</web-app>");
                // The LDAP password becomes c&p" with the & escaped in the XML. server.xml must
                // hold it so that it parses back to exactly that text.
                server.Write("config/security/security.xml", ServerFolder.Security.Replace(">cp<", ">c&amp;p\"<"));
                var security = new ServerSecuritysConfig();
                Assert.True(security.Initialize());
                security.Securitys.CreateUser(security.Securitys.Users, true);
                security.Securitys.Users[0].Name = "anna";
                security.Securitys.Users[0].Password = "secret1";
                security.Securitys.Https = true;

                Assert.True(security.TuneTomcat());
                string md5;
                using (var hash = MD5.Create())
                    md5 = string.Concat(hash.ComputeHash(Encoding.UTF8.GetBytes("secret1")).Select(b => b.ToString("x2")));
                Assert.Contains("username=\"anna\" password=\"" + md5 + "\"", server.Read("tomcat/conf/tomcat-users.xml"));
                // Only the config's users are let in.
                Assert.Single(XDocument.Parse(server.Read("tomcat/conf/tomcat-users.xml")).Descendants("user"));
                var serverXml = server.Read("tomcat/conf/server.xml");
                Assert.Contains("connectionURL=\"ldap://localhost:389\"", serverXml);
                Assert.Equal("c&p\"", XDocument.Parse(serverXml).Descendants("Realm").Last().Attribute("connectionPassword").Value);
                // Https set to true shows up as an SSL-enabled connector.
                Assert.Contains("SSLEnabled=\"true\"", serverXml);
                Assert.Contains("<auth-method>BASIC</auth-method>", server.Read("tomcat/webapps/polywall/WEB-INF/web.xml"));

                // With LDAP on, the config's users are left out; without markers nothing is written.
                security.Securitys.LdapEnable = true;
                server.Write("tomcat/webapps/polywall/WEB-INF/web.xml", "<web-app/>");
                // web.xml has no markers now, so the call returns false. tomcat-users.xml is still
                // rewritten, though, and anna, written by the first call, is gone.
                Assert.False(security.TuneTomcat());
                Assert.DoesNotContain("anna", server.Read("tomcat/conf/tomcat-users.xml"));
            }
        }

        [Fact]
        public void StoreTakesADefaultSecurityConfigForAMissingFileWhenItHoldsNone()
        {
            using (var server = new ServerFolder())
            {
                // This first refresh leaves the store holding only a rooms config, so the next
                // refresh finds no security config to keep.
                ConfigManager.RefreshConfigs(new List<AbstractConfig> { new ServerRoomsConfig() });
                var rooms = new ServerRoomsConfig();
                ConfigManager.RefreshConfigs(new List<AbstractConfig>
                    { rooms, new ServerSecuritysConfig(new ConfigInfo { Path = Path.Combine(server.Root, "none.xml") }) });
                // The very rooms instance passed in is kept. The security config, whose path names
                // a file that does not exist, is answered by one that still initializes.
                Assert.Same(rooms, ConfigManager.GetConfig<ServerRoomsConfig>());
                Assert.True(ConfigManager.GetConfig<ServerSecuritysConfig>().Initialize());
            }
        }

        [Fact]
        public void DefaultVisualizerConfigurationSavesAndLoadsAgain()
        {
            using (new ServerFolder())
            {
                var config = new VisualizerConfig();
                // GetDefaultConfig fills the object without reading a file; saving it and loading
                // a new instance shows the defaults round-trip.
                Assert.True(config.GetDefaultConfig() && config.Save(config.ConfigInfo.Path));
                Assert.True(new VisualizerConfig().Initialize());
            }
        }

        [Fact]
        public void WebUiLanguageIsListedAndSwitchedInCaptionsJs()
        {
            using (var server = new ServerFolder())
            {
                server.Write("tomcat/webapps/polywall/Captions-en.xml", "<captions name=\"English\"/>");
                server.Write("tomcat/webapps/polywall/Captions-de.xml", "<captions name=\"Deutsch\"/>");
                server.Write("tomcat/webapps/polywall/captions.js", "load(\"Captions-en.xml\");");
                var language = LanguageInfo.Instance;
                // The languages come from the Captions-*.xml names, and the selection from the
                // file that captions.js loads.
                Assert.Equal("English", language.SelectedLanguage.Value);
                language.SelectedLanguage = language.AvaliableLanguages.Single(l => l.Value == "Deutsch");
                language.Save();
                // Save changes only the file name inside the load call.
                Assert.Equal("load(\"Captions-de.xml\");", server.Read("tomcat/webapps/polywall/captions.js"));
            }
        }

        [Fact]
        public void WebCacheIsEmptiedButKept()
        {
            // The cache lives in cef/cache beside the assembly; a subfolder and a file give it
            // entries of both kinds.
            var cache = Path.Combine(Path.GetDirectoryName(typeof(WebCacheCleaner).Assembly.Location), "cef", "cache");
            Directory.CreateDirectory(Path.Combine(cache, "sub"));
            File.WriteAllText(Path.Combine(cache, "page"), "x");
            Assert.True(WebCacheCleaner.CanCleanCache());
            WebCacheCleaner.CleanCache();
            // Cleaning may finish after CleanCache returns, so this polls up to 50 times at 100
            // ms, five seconds in all.
            for (var i = 0; i < 50 && Directory.EnumerateFileSystemEntries(cache).Any(); i++)
                Thread.Sleep(100);
            // EnumerateFileSystemEntries throws on a missing folder, so this also shows the folder
            // was kept.
            Assert.Empty(Directory.EnumerateFileSystemEntries(cache));
        }

        [Fact]
        public void TrialAndLicenceReadAsAbsentWithoutTheOwnersKey()
        {
            using (new ServerFolder())
            {
                var roomList = new ServerRoomListConfig();
                Assert.True(roomList.Initialize());
                var model = roomList.RoomList;
                Assert.Equal(-2, model.TrialDaysLeft);
                Assert.Equal(-1, model.LicenseDays);
                Assert.False(model.IsPro);
                // Event logging is for PRO licences only.
                model.LogEvents = true;
                // The setter has no effect while IsPro is false.
                Assert.False(model.LogEvents);
                // No trial text is offered either.
                Assert.Equal(string.Empty, new LicenseViewModel(model).TrialInfo);
            }
        }
    }
}
