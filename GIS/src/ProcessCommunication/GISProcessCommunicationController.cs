/*
 * Applies SourceChange messages from other processes to the GIS form. After the base handling,
 * each non-null field of the GIS metadata triggers one map action, in this order: zoom, pan,
 * visible layers, then centering on a point, so one message can carry several actions. The service
 * behavior keeps a single controller instance and runs one call at a time. Source creation for
 * this controller uses the GIS source creator.
 */
using System;
using System.Linq;
using GIS.UI;
using Plugins.ProcessCommunication;
using System.ServiceModel;
using GIS;
using System.Windows.Controls;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Projection;
using System.Diagnostics;

namespace GIS.ProcessCommunication
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    class GISProcessCommunicationController : PluginProcessCommunicateController
    {
        protected override Interfaces.ISourceCreator CreateSourceCreator()
        {
            return new SourceCreation.GISSourceCreator();
        }

        protected override void SourceChange(Interfaces.ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            // Both casts throw if the meta is not GIS metadata or the form is not a GisForm.
            GISSourceMeta gisSourceMeta = (GISSourceMeta)sourceMeta;
            GisForm gisForm = (GisForm)form;
            if (gisSourceMeta.CurrentZoom != null)
            {
                // Matching is exact and case-sensitive; any other string does nothing.
                if (gisSourceMeta.CurrentZoom.Equals("in"))
                    gisForm.ZoomIn();
                else if (gisSourceMeta.CurrentZoom.Equals("out"))
                    gisForm.ZoomOut();
            }
            if (gisSourceMeta.ScrollPosition != null)
            {
                if (gisSourceMeta.ScrollPosition.Equals("left"))
                    gisForm.ScrollLeft();
                else if (gisSourceMeta.ScrollPosition.Equals("right"))
                    gisForm.ScrollRight();
                else if (gisSourceMeta.ScrollPosition.Equals("up"))
                    gisForm.ScrollUp();
                else if (gisSourceMeta.ScrollPosition.Equals("down"))
                    gisForm.ScrollDown();
            }
            if (gisSourceMeta.Layers != null)
            {
                gisForm.SetLayers(gisSourceMeta.Layers);
            }
            // Both coordinates are needed, and one alone is ignored; GoToPoint takes longitude
            // first, as x.
            if (gisSourceMeta.Latitude != null && gisSourceMeta.Longitude != null)
            {
                double latitude = (double)gisSourceMeta.Latitude;
                double longitude = (double)gisSourceMeta.Longitude;
                gisForm.GoToPoint(longitude, latitude);
            }
        }
    }
}
