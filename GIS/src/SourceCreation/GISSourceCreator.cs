/*
 * Converts between the generic source record (a sourceType with its workparameters list) and the
 * GIS meta object, in both directions. When reading, AssignWorkParameters looks up five named
 * parameters and copies each one it can parse onto a GISSourceMeta. When writing,
 * AssignWorkParametersType appends latitude, longitude and layers, each only when it is set. Both
 * run the base implementation first and then cast the meta to GISSourceMeta, so callers must pass
 * the object that CreateInitialSourceMeta produces.
 */
using System;
using System.Linq;
using Plugins.SourceCreation;
using Persistence.XSD;
using Interfaces;
using GIS;
using NLog;

namespace GIS.SourceCreation
{
    public class GISSourceCreator:SourceCreator
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Forwards unchanged, so GIS adds no attributes beyond those the base class assigns.
        /// </summary>
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
        }

        /// <summary>
        /// Each parameter is read on its own. If one is missing, First throws
        /// InvalidOperationException, which is swallowed, so that property stays null and the
        /// others are still read.
        /// </summary>
        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
            // The cast sits outside every try, so a meta of another type throws
            // InvalidCastException to the caller before any parameter is read.
            GISSourceMeta gisSourceMeta = (GISSourceMeta)sourceMeta;
            try
            {
                // Only the zoom value is trimmed. A scroll value with surrounding spaces would not
                // match the command strings.
                string currentZoom = source.workparameters.First(a => a.name == "current-zoom").Value.Trim();
                // A parameter that is present with a null Value makes Trim throw
                // NullReferenceException, which is caught, so CurrentZoom keeps its previous
                // value.
                gisSourceMeta.CurrentZoom = currentZoom;
            }
            catch (FormatException e) { }
            catch (OverflowException e) { }
            catch (InvalidOperationException e) { }
            catch (ArgumentNullException e) { }
            catch (NullReferenceException e) { }
            // The empty initial value never reaches the meta, because ScrollPosition is assigned
            // only when the lookup succeeds.
            string scrollPosition = String.Empty;
            try
            {
                scrollPosition = source.workparameters.First(a => a.name == "scroll-position").Value;
                gisSourceMeta.ScrollPosition = scrollPosition;
            }
            catch (InvalidOperationException e) { }
            catch (ArgumentNullException e) { }
            catch (NullReferenceException e) { }
            catch (FormatException e) { }
            catch (OverflowException e) { }
            string latitude = String.Empty;
            try
            {
                // The lookup and the parse share one try. A value such as "abc" throws
                // FormatException below, and Latitude keeps its previous value.
                latitude = source.workparameters.First(a => a.name == "latitude").Value;
                // double.Parse uses the current culture, so the decimal separator must match the
                // one the sender used.
                gisSourceMeta.Latitude = double.Parse(latitude);
            }
            catch (InvalidOperationException e) { }
            catch (ArgumentNullException e) { }
            catch (NullReferenceException e) { }
            catch (FormatException e) { }
            catch (OverflowException e) { }
            string longitude = String.Empty;
            try
            {
                longitude = source.workparameters.First(a => a.name == "longitude").Value;
                // Longitude is parsed independently of latitude, so a source carrying only one
                // coordinate still sets it, though the controller jumps only when both are
                // present.
                gisSourceMeta.Longitude = double.Parse(longitude);
            }
            catch (InvalidOperationException e) { }
            catch (ArgumentNullException e) { }
            catch (NullReferenceException e) { }
            catch (FormatException e) { }
            catch (OverflowException e) { }
            string layers = String.Empty;
            try
            {
                // Unlike current-zoom, the layers value is not trimmed, so " Roads|" keeps its
                // leading space and matches no layer name.
                layers = source.workparameters.First(a => a.name == "layers").Value;
                gisSourceMeta.Layers = layers;
            }
            catch (InvalidOperationException e) { }
            catch (ArgumentNullException e) { }
            catch (NullReferenceException e) { }
            catch (FormatException e) { }
            catch (OverflowException e) { }
        }

        public override ISourceMeta CreateInitialSourceMeta()
        {
            // Returns the GIS-specific meta type that the casts in both Assign methods require.
            return new GISSourceMeta();
        }

        protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignAttributeType(_source, _sourceMeta);
        }

        protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            // The base parameters are added first, so the GIS parameters follow them in the list.
            base.AssignWorkParametersType(_source, _sourceMeta);
            GISSourceMeta sourceMeta = (GISSourceMeta)_sourceMeta;
            // Coordinates are written with three decimals, so 55.75583 becomes "55.756". Zoom and
            // scroll are never written back.
            if (sourceMeta.Latitude != null)
            {
                _source.workparameters.Add(new parameterType()
                {
                    name = "latitude",
                    Value = String.Format("{0:0.000}", sourceMeta.Latitude)
                });
            }
            if (sourceMeta.Longitude != null)
            {
                // Formatting uses the current culture, as does double.Parse when reading, so both
                // ends must share a decimal separator. Three decimals of a degree of latitude are
                // roughly 110 m.
                _source.workparameters.Add(new parameterType()
                {
                    name = "longitude",
                    Value = String.Format("{0:0.000}", sourceMeta.Longitude)
                });
            }
            // The layers string goes out unchanged, trailing "|" included, so SetLayers can read
            // it back.
            if(sourceMeta.Layers != null)
            {
                _source.workparameters.Add(new parameterType()
                {
                    name = "layers",
                    Value = sourceMeta.Layers
                });
            }
        }

        protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);
        }
    }
}
