/*
 * On Init, launches this same assembly as a separate process with the "InputsFetcher" argument,
 * which regenerates the input files. Showing a source defers to the base module.
 */
using System.Diagnostics;
using System.Linq;
using Interfaces;
using Plugins.ImplImport;
using Persistence.XSD;

namespace Yuan.Visualization
{
  class YuanVisualizatorModule : VisualizatorModule
  {
    protected override void _ShowSource(sourceType source, ISourceCreator sourceCreator, Wrapper wrapper)
    {
      base._ShowSource(source, sourceCreator, wrapper);
      var inputId = source.metainfo.parameter.First(a => a.name == "inputID").Value.Trim();
    }

    public override void Init()
    {
      base.Init();
      var si = new ProcessStartInfo { Arguments = "InputsFetcher", FileName = GetType().Assembly.Location };
      Process.Start(si);
    }
  }
}
