/*
 * Converts between a persisted source's named work parameters and the web-specific fields of
 * WebSourceMeta. AssignWorkParameters reads the keys current-zoom, webTimerInterval,
 * isWebTimerActive and scroll-position into the meta, and AssignWorkParametersType writes the same
 * keys back out, so the key strings in both methods must stay identical. Each key is parsed in its
 * own try block, so a missing or malformed value leaves only that property null and does not stop
 * the others. The other overrides only delegate to the base creator.
 */
using System;
using System.Linq;
using Interfaces;
using NLog;
using Persistence.XSD;
using Plugins.SourceCreation;

namespace Web.SourceCreation
{
	public class WebSourceCreator : SourceCreator
	{

		#region parse custom parameters
		private static Logger logger = LogManager.GetCurrentClassLogger();
		protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
		{
			base.AssignAttributes(source, sourceMeta);
		}
		protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
		{
			base.AssignMetaInfo(source, sourceMeta);
		}
		protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
		{
			base.AssignWorkParameters(source, sourceMeta);
			// The cast sits outside every try block, so a meta of another type throws
			// InvalidCastException to the caller; CreateInitialSourceMeta supplies the expected
			// type.
			WebSourceMeta webSourceMeta = (WebSourceMeta)sourceMeta;

			try
			{
				// First throws InvalidOperationException when no parameter has this name, and a
				// null Value fails at Trim; both are caught and CurrentZoom stays null.
				string currentZoom = source.workparameters.First(a => a.name == "current-zoom").Value.Trim();
				// A cloned culture with '.' as the decimal separator makes "1.5" parse as 1.5 even
				// where the current culture uses a comma; the clone is writable and leaves the
				// current culture untouched.
				var info = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone();
				info.NumberFormat.NumberDecimalSeparator = ".";
				webSourceMeta.CurrentZoom = float.Parse(currentZoom, System.Globalization.NumberStyles.Any, info);
			}
			catch (FormatException) { }
			catch (OverflowException) { }
			catch (InvalidOperationException) { }
			catch (ArgumentNullException) { }
			catch (NullReferenceException) { }

			try
			{
				// The number is stored as given, e.g. "5" becomes 5; WebForm.WebTimerInterval
				// treats it as seconds.
				string webTimerInterval = source.workparameters.First(a => a.name == "webTimerInterval").Value;
				webSourceMeta.WebTimerInterval = Int32.Parse(webTimerInterval);
			}
			catch (FormatException) { }
			catch (OverflowException) { }
			catch (InvalidOperationException) { }
			catch (ArgumentNullException) { }
			catch (NullReferenceException) { }

			try
			{
				// Boolean.Parse accepts "True" or "False" in any letter case, matching what
				// bool.ToString writes in AssignWorkParametersType.
				string webTimerFlag = source.workparameters.First(a => a.name == "isWebTimerActive" ).Value;
				webSourceMeta.WebTimerFlag = Boolean.Parse(webTimerFlag);
			}
			catch (FormatException) { }
			catch (OverflowException) { }
			catch (InvalidOperationException) { }
			catch (ArgumentNullException) { }
			catch (NullReferenceException) { }

			string scrollPosition = String.Empty;
			try
			{
				scrollPosition = source.workparameters.First(a => a.name == "scroll-position").Value;

				// Expects exactly two parts such as "0x250"; a wrong count is logged, and fewer
				// than two parts are skipped.
				string[] pos = scrollPosition.Split('x');
				if(pos.Length != 2)
					logger.Error("Параметр scroll-position неверно сформирован. (" + scrollPosition + ")");
				// Each part is trimmed before conversion, so "10 x 40" gives the parts "10" and
				// "40".
				webSourceMeta.ScrollPosition1 = new WebSourceMeta.ScrollPosition()
													{
														X =ConvertingTools.StringToInt.ConvertStringToInt(pos[0].Trim()),
														Y =ConvertingTools.StringToInt.ConvertStringToInt(pos[1].Trim())
													};
			}
			catch (InvalidOperationException) { }
			catch (ArgumentNullException) { }
			catch (NullReferenceException) { }
			catch (FormatException) { }
			catch (OverflowException) { }
			catch (IndexOutOfRangeException) { }
		}

		#endregion

		#region create initial source meta object

		/// <summary>
		/// Supplies the WebSourceMeta instance that the Assign methods cast to.
		/// </summary>
		public override ISourceMeta CreateInitialSourceMeta()
		{
			return new WebSourceMeta();
		}

		#endregion

		#region parse custom parameters type

		protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
		{
			base.AssignAttributeType(_source, _sourceMeta);
		}

		protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
		{
			base.AssignWorkParametersType(_source, _sourceMeta);

			WebSourceMeta webSourceMeta = (WebSourceMeta)_sourceMeta;

			// A key is written only when its property is set, so a value whose parse failed
			// produces no entry rather than an empty one.
			if (webSourceMeta.ScrollPosition1 != null)
			{
				// ScrollPosition.ToString writes the "XxY" form that AssignWorkParameters splits
				// on 'x'.
				_source.workparameters.Add(new parameterType
											{
												name = "scroll-position",
												Value = webSourceMeta.ScrollPosition1.ToString()
											});
			}
			if (webSourceMeta.CurrentZoom != null)
			{
				_source.workparameters.Add(new parameterType
											{
												name = "current-zoom",
												Value = webSourceMeta.CurrentZoom.Value.ToString()
											});
			}
			if (webSourceMeta.WebTimerInterval != null)
			{
				_source.workparameters.Add(new parameterType
											{
												name = "webTimerInterval",
												Value = webSourceMeta.WebTimerInterval.Value.ToString()
											});
			}
			if (webSourceMeta.WebTimerFlag != null)
			{
				_source.workparameters.Add(new parameterType
											{
												name = "isWebTimerActive",
												Value = webSourceMeta.WebTimerFlag.Value.ToString()
											});
			}
		}

		protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
		{
			base.AssignMetaInfoType(_source, _sourceMeta);
		}

		#endregion
	}
}
