/*
 * Builds a YuanSourceMeta from a persisted source. The meta-info parameters supply the input id
 * and volume. A "volume" work parameter, if present, then replaces that volume before the base
 * class assigns its own work parameters. A missing parameter or null section is swallowed and
 * leaves the earlier values in place.
 */
using System;
using System.Linq;
using Interfaces;
using Persistence.XSD;
using Plugins.SourceCreation;

namespace Yuan.SourceCreation
{
  class YuanSourceCreator : SourceCreator
  {
    protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
    {
      base.AssignAttributes(source, sourceMeta);
    }

    protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
    {
      base.AssignMetaInfo(source, sourceMeta);
      var meta = (YuanSourceMeta)sourceMeta;
      // get data from xml
      try
      {
        // First throws InvalidOperationException when no "inputID" parameter exists; that is
        // caught, so neither field is set. If inputID exists but volume does not, only InputId is
        // set.
        var inputId = source.metainfo.parameter.First(a => a.name == "inputID").Value.Trim();

        // assign
        meta.InputId = inputId;
        meta.Volume = source.metainfo.parameter.First(a => a.name == "volume").Value.Trim();
      }
      catch (FormatException)
      {
      }
      catch (OverflowException)
      {
      }
      catch (InvalidOperationException)
      {
      }
      catch (ArgumentNullException)
      {
      }
      catch (NullReferenceException)
      {
      }
    }

    protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
    {
      var meta = (YuanSourceMeta)sourceMeta;
      try
      {
        // A volume work parameter overrides the input file's one, before the base class assigns
        // its own.
        var volume = source.workparameters.First(a => a.name == "volume").Value.Trim();
        meta.Volume = volume;
      }
      catch (FormatException)
      {
      }
      catch (OverflowException)
      {
      }
      catch (InvalidOperationException)
      {
      }
      catch (ArgumentNullException)
      {
      }
      catch (NullReferenceException)
      {
      }
      base.AssignWorkParameters(source, sourceMeta);
    }

    /// <summary>
    /// The Assign methods cast their meta to YuanSourceMeta, so they need an instance of this type.
    /// </summary>
    public override ISourceMeta CreateInitialSourceMeta()
    {
      return new YuanSourceMeta();
    }
  }
}
