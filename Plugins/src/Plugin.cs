using System.ComponentModel.Composition;
using Interfaces;
using NLog;
using NetTools;

namespace Plugins
{
    /// <summary>
    /// Описывает базовую функциональность плагинов.
    /// </summary>    
    public class Plugin
    {
    }
}
