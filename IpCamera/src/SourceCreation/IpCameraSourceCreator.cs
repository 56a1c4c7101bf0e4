/*
 * Builds camera source metadata from a request's source description. Each override first runs the
 * base step, and only the work-parameter step adds anything: it reads an "autostart" value into
 * the meta's AutoStart flag. CreateInitialSourceMeta supplies the concrete meta object that these
 * steps then cast and fill.
 */
using System;
using System.Linq;
using Plugins.SourceCreation;
using Persistence.XSD;
using Interfaces;
using IpCamera;

namespace IpCamera.SourceCreation
{
    public class IpCameraSourceCreator : SourceCreator
    {
		/*
		 * Инициализирует состояние источника видеопотока.
		 * sourceMeta - созданное состояние источника.
		 * source - параметры из URL-запроса.
		 */
		protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
		{
			base.AssignAttributes(source, sourceMeta);
		}

		protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
		{
			base.AssignMetaInfo(source, sourceMeta);
			var videoSourceMeta = (IpCameraSourceMeta)sourceMeta;
		}

		protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
		{
			base.AssignWorkParameters(source, sourceMeta);
			var videoSourceMeta = (IpCameraSourceMeta)sourceMeta;

			try
			{
				// First throws InvalidOperationException when no parameter is named "autostart",
				// and a null list or value throws as well. The catches below swallow these, so
				// AutoStart keeps its prior value, null on a fresh meta. Example: " TRUE " is
				// trimmed and lowercased to "true", giving true; "yes" gives false.
				string autoStartParameter = source.workparameters.First(a => a.name == "autostart").Value.Trim();
                videoSourceMeta.AutoStart = autoStartParameter.ToLower().Equals("true");
			}
			catch (FormatException) { }
			catch (OverflowException) { }
			catch (InvalidOperationException) { }
			catch (ArgumentNullException) { }
			catch (NullReferenceException) { }
		}
		/*
		 * Инициализирует тип источника видеопотока.
		 * source - параметры из запроса.
		 * sourceMeta - созданное состояние источника.
		 */
		protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
		{
			base.AssignAttributeType(_source, _sourceMeta);
		}

		protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
		{
			base.AssignMetaInfoType(_source, _sourceMeta);
		}

		protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
		{
			base.AssignWorkParametersType(_source, _sourceMeta);
		}
		/*
		 * Начальное состояние.
		 */
		public override ISourceMeta CreateInitialSourceMeta()
		{
			// Every cast to IpCameraSourceMeta in this creator relies on this type being returned
			// here.
			return new IpCameraSourceMeta();
		}	
    }
}
