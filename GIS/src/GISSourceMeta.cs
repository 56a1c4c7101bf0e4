/*
 * Carries GIS map state between processes: zoom and scroll commands, a center point and layer
 * names, each left null when that part is not being changed.
 */
using System;
using Interfaces;
using Plugins;

namespace GIS
{
    class GISSourceMeta : SourceMeta
    {
        /// <summary>
        /// Holds "in" or "out"; the controller ignores any other value.
        /// </summary>
        private string _currentZoom;
        private string _scrollPosition;
        private double? _latitude;
        private double? _longitude;
        private string layers;

        /// <summary>
        /// Always reports that this source needs no download.
        /// </summary>
        public override Boolean PluginNeedDownload()
        {
            return false;
        }

        public string CurrentZoom
        {
            get { return _currentZoom; }
            set { _currentZoom = value; }
        }

        public string ScrollPosition
        {
            get { return _scrollPosition; }
            set { _scrollPosition = value; }
        }

        public double? Latitude
        {
            get { return _latitude; }
            set { _latitude = value; }
        }

        public double? Longitude
        {
            get { return _longitude; }
            set { _longitude = value; }
        }

        public string Layers
        {
            get { return layers; }
            set { layers = value; }
        }
    }
}
