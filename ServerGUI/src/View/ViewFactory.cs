using System;
using System.Collections.Generic;
using TorviVan;
using TorviVan.ConfigComponents.Repositories;
using TorviVan.ConfigComponents.RoomList;
using TorviVan.ConfigComponents.Rooms;
using TorviVan.ConfigComponents.Securitys;
using TorviVan.Language;

namespace ServerGUI.View
{
    /// <summary>
    /// Builds one view per model and hands the same view out again, so edits and handlers stay
    /// with it.
    /// </summary>
    public static class ViewFactory
    {
        private static readonly Dictionary<Tuple<Type, object>, ViewBase> _views = new Dictionary<Tuple<Type, object>, ViewBase>();
        private static ImportExportView _importExportView;

        private static T Get<T>(object model, Func<T> create) where T : ViewBase
        {
            var key = Tuple.Create(typeof(T), model);
            ViewBase view;
            if (!_views.TryGetValue(key, out view))
                _views[key] = view = create();
            return (T)view;
        }

        public static RoomView GetRoomView(Room room)
        {
            return Get(room, () => new RoomView(room));
        }

        public static RoomListView GetRoomListView(RoomList roomList, Rooms rooms)
        {
            return Get(roomList, () => new RoomListView(roomList, rooms));
        }

        public static RepositoriesView GetRepositoriesView(Repositories repositories)
        {
            return Get(repositories, () => new RepositoriesView(repositories));
        }

        public static LicenseView GetLicenseView(RoomList roomList)
        {
            return Get(roomList, () => new LicenseView(roomList));
        }

        public static SecurityView GetSecurityView(Securitys securitys)
        {
            return Get(securitys, () => new SecurityView(securitys));
        }

        public static Language GetLanguageView(LanguageInfo languageInfo)
        {
            return Get(languageInfo, () => new Language(languageInfo));
        }

        /// <summary>
        /// One import/export view for the program's life: it carries the ConfigsImported handler,
        /// and later calls only hand it the current configs.
        /// </summary>
        public static ImportExportView GetImportExportView(ConfigsContainer configs)
        {
            if (_importExportView == null)
                _importExportView = new ImportExportView(configs);
            else
                _importExportView.SetConfigs(configs);
            return _importExportView;
        }

        /// <summary>
        /// Drops the views of the old configs.
        /// </summary>
        public static void Clear()
        {
            _views.Clear();
        }
    }
}
