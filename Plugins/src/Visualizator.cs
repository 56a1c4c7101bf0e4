/*
 * Defines the lifecycle of a visualizer. Init and Done call the abstract OnInit and OnDone that
 * each subclass implements. The window-handle methods do nothing by default: DoCommand returns
 * null and IsAlive returns false until a subclass overrides them.
 */
using System;
using System.ComponentModel.Composition;
using Interfaces;

namespace Plugins
{
    /// <summary>
    /// Трансляция.
    /// </summary>
    public abstract class Visualizator
    {
        protected abstract bool OnInit();
        protected abstract void OnDone();

        /// <summary>
        /// Инициализация.
        /// </summary>
        public bool Init()
        {
            return OnInit();
        }

        public virtual void DestroyForm(IntPtr handle)
        {

        }

        /// <summary>
        /// Завершение.
        /// </summary>
        public void Done()
        {
            OnDone();
        }

        public virtual void BringToFront(IntPtr handle)
        {

        }
        public virtual void SendToBack(IntPtr handle)
        {
        }
        public virtual string DoCommand(IntPtr handle, string command)
        {
            return null;
        }
        public virtual bool IsAlive(IntPtr handle)
        {
            return false;
        }


    }
}
