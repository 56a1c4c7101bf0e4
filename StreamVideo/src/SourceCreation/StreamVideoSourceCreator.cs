using System;
using System.Linq;
using Interfaces;
using Persistence.XSD;
using Plugins.SourceCreation;

namespace StreamVideo.SourceCreation
{
    /// <summary>
    /// Класс, создающий контрол контента. 
    /// </summary>
    public class StreamVideoSourceCreator : SourceCreator
    {
        #region SourceCreator

        /// <summary>
        /// Выставляет аттрибуты источника в source-е.
        /// </summary>
        /// <param name="source">Источник. Входной параметр. В него добавляются аттрибуты.</param>
        /// <param name="sourceMeta">Интерфейс мета информации источника.</param>
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            // No attributes are added beyond those of the base class.
            base.AssignAttributes(source, sourceMeta);
        }

        /// <summary>
        /// Выставляет meta инфу в source-е.
        /// </summary>
        /// <param name="source">Источник. Входной параметр. В него добавляются аттрибуты.</param>
        /// <param name="sourceMeta">Интерфейс мета информации источника.</param>
        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            // The cast throws when the meta is of another type, so callers must pass a
            // StreamVideoSourceMeta.
            StreamVideoSourceMeta videoSourceMeta = (StreamVideoSourceMeta)sourceMeta;
        }

        /// <summary>
        /// Выставляет параметры для работы в source-е.
        /// </summary>
        /// <param name="source">Источник. Входной параметр. В него добавляются аттрибуты.</param>
        /// <param name="sourceMeta">Интерфейс мета информации источника.</param>
        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
            StreamVideoSourceMeta videoSourceMeta = (StreamVideoSourceMeta)sourceMeta;

            try
            {
                // First throws InvalidOperationException when there is no "autostart" parameter,
                // and a null list or null value throws NullReferenceException or
                // ArgumentNullException; each of these is caught, so AutoStart is left unchanged,
                // null by default.
                string autoStartParameter = source.workparameters.First(a=>a.name == "autostart").Value.Trim();
                // The comparison ignores case and surrounding spaces, so " True " gives true and
                // any other text gives false.
                videoSourceMeta.AutoStart = autoStartParameter.ToLower().Equals("true");
            }
            catch (FormatException){}
            catch (OverflowException){}
            catch (InvalidOperationException){}
            catch (ArgumentNullException){}
            catch (NullReferenceException){}
        }

        /// <summary>
        /// Выставляет аттрибуты типа источника в source-е.
        /// </summary>
        /// <param name="_source">Источник. Входной параметр. В него добавляются аттрибуты.</param>
        /// <param name="_sourceMeta">Интерфейс мета информации источника.</param>
        protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignAttributeType(_source, _sourceMeta);
        }

        /// <summary>
        /// Выставляет meta инфу типа источника в source-е.
        /// </summary>
        /// <param name="_source">Источник. Входной параметр. В него добавляются аттрибуты.</param>
        /// <param name="_sourceMeta">Интерфейс мета информации источника.</param>
        protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);
        }

        /// <summary>
        /// Выставляет параметры для работы типа источника в source-е.
        /// </summary>
        /// <param name="_source">Источник. Входной параметр. В него добавляются аттрибуты.</param>
        /// <param name="_sourceMeta">Интерфейс мета информации источника.</param>
        protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);
        }

        /// <summary>
        /// Создаёт первоначальную мета информацию источника.
        /// </summary>
        /// <returns>Мета информация источника.</returns>
        public override ISourceMeta CreateInitialSourceMeta()
        {
            // A new meta starts with AutoStart null, which means autostart has not been set.
            return new StreamVideoSourceMeta{};
        }
        #endregion SourceCreator
    }
}
