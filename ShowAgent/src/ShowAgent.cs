/*
 * Shows content sources on a display agent, drives the drawing form and tracks z-order. The
 * constructor starts an STA thread that runs the background message loop, starts the z-index
 * controller, and, if drawing is enabled, starts a second STA thread for the drawing form.
 * AddSource asks the plugin for the source's type to build its metadata, picks a download path,
 * checks the required fields and calls the plugin's ShowSource. It records id-to-type and
 * id-to-file entries. Plugin events bring back window handles for the controller and remove those
 * entries when a source closes. A count of shown video sources hides the drawing form while any of
 * them is on screen.
 */
using System.Threading;
using System.Linq;
using System.Windows.Forms;
using System;
using System.Net;
using Persistence.XSD;
using System.Collections.Generic;
using ShowAgent.UI;
using System.Drawing;
using Configuration;
using Interfaces;
using UITools;
using Plugins.Exceptions;
using Visualization;
using Plugins;
using ShowAgent.Zindex;
using NetTools;
using HTTPTools;

namespace ShowAgent
{
	#region DISALBE STYLECOP WARNIGNS

	#pragma warning disable 1591 //Не документированный публичный класс или член класса
	#pragma warning disable 0162 //Обнаружен недостижимый код
    
	#endregion

    /// <summary>
    /// Message-loop context for the background UI thread. Its synchronization context lets other
    /// threads run work on that thread, and it records when the application has begun to exit.
    /// </summary>
    internal class MyApplicationContext : ApplicationContext
    {
	    /// <summary>
	    /// Captured once in the constructor. ShowAgent passes delegates through it with Send, so
	    /// they run on the thread that built this context.
	    /// </summary>
	    private readonly SynchronizationContext _syncContext;
        private bool _isExited;
        public bool IsExited
        {
            get { return _isExited; }
        }

        public SynchronizationContext SyncContext
        {
            get { return _syncContext; }
        }

        internal MyApplicationContext()
		{
            #pragma warning disable 168 //Disable "variable is never used warning"
            // Constructing a Form installs the Windows Forms synchronization context on the
            // current thread, so the capture below returns a context that posts to this thread
            // rather than null.
            var tempForCreateingSystemFormInitialize = new Form();
            #pragma warning restore 168 //Enable warning again

			_syncContext = SynchronizationContext.Current;
            // ApplicationExit is a static event. Setting the flag from it lets later marshalled
            // calls see that the loop is ending and skip their work.
            Application.ApplicationExit += Application_ApplicationExit;
			// When this setting is on, the permanent background form is shown here. Both
			// SetBackground overloads and ClearBackground then return without doing anything.
			if(!ConfigurationManager.Instance.Configuration.ShowBackgroundForm)
				return;
			var form = new BackgroundForm();
			form.Show();
		}

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            _isExited = true;
        }
    }

    /// <summary>
    /// Класс внутреннего агента 
    /// </summary>
    public class ShowAgent : IShowAgent
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        //Объект конфигурации
        private readonly Configuration.Configuration _config;

        //Основная форма
        private BackgroundForm _form;
        //Форма рисования
        private DrawingForm _drawingForm;
        //Контекст приложения гланой формы
		private MyApplicationContext _backgroundFormApplicationContext;

        /// <summary>
        /// Source id to source type, for sources whose ShowSource call returned. It is guarded by
        /// _commonLock, and entries are removed only in VisualizatorModule_FormClosedEvent.
        /// </summary>
        private readonly Dictionary<string, string> _idToType = new Dictionary<string, string>();
        /// <summary>
        /// Source id to download path, kept only for sources that are not treated as local files.
        /// It is guarded by locking the dictionary itself, not _commonLock.
        /// </summary>
        private readonly Dictionary<string, string> _idToFile = new Dictionary<string, string>();

        /// <summary>
        /// Set once a marker stroke, or an eraser stroke with points, has been drawn. Any source
        /// add, close or change clears it, so the next DrawLine raises the drawing form to the top
        /// again.
        /// </summary>
        private bool _isDrawing;

        private readonly object _commonLock = new object();

        private readonly ZindexController _zindexController = new ZindexController();

        /// <summary>
        /// Number of video or stream-video sources being shown. It goes from 0 to 1 when the
        /// drawing form is hidden and from 1 to 0 when it is shown again. It is only read and
        /// changed under _videoDrawingFormHackLock.
        /// </summary>
        private int _videoDrawingFormHack = 0;
        private readonly object _videoDrawingFormHackLock = new object();

		/// <summary>
		/// Конструктор агента
		/// </summary>
        public ShowAgent()
        {
			// Early initialisation of these two plugins' modules. Any failure here, including a
			// missing plugin, is ignored and construction carries on.
			try
			{
				PluginManager.Instance.GetPlugin("videowall").VisualizatorModule.Init();
				PluginManager.Instance.GetPlugin("stream-video").VisualizatorModule.Init();
			}
			catch { }

			// The closed-source handler is attached before any thread starts, so the first source
			// shown can already report its closing.
			foreach (var plugin in PluginManager.Instance.GetAllPlugins())
			{
				plugin.VisualizatorModule.SourceClosedEvent += VisualizatorModule_FormClosedEvent;
			}


            // Assigned before the UI thread starts, because ThreadProc reads _config straight
            // away.
            _config = ConfigurationManager.Instance.Configuration;

            // Windows Forms needs a single-threaded apartment. This thread owns the background
            // message loop until CloseShowAgent ends it.
            var thread = new Thread(ThreadProc);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();


            _zindexController.Start();

            // Without drawing enabled, _drawingForm stays null. The video counter code, DrawLine's
            // callers and ThreadProc's shutdown all depend on that null.
            if (ConfigurationManager.Instance.Configuration.DrawingEnable)
            {
                var threadDrawing = new Thread(ThreadProcDrawing);
                threadDrawing.SetApartmentState(ApartmentState.STA);
                threadDrawing.Start();
            }
        }

        /// <summary>
        /// Возвращает id всех внутренних активных источников 
        /// </summary>
        /// <returns>Id всех внутренних активных источников</returns>
        public string[] GetSourceIDs()
        {
            try
            {
                var idList = new List<string>();
                lock (_commonLock)
                {
                    foreach (var source in _idToType)
                    {
                        var plugin = PluginManager.Instance.GetPlugin(source.Value);
                        // Only sources whose plugin asks for a custom preview are listed. An id
                        // whose stored type has no plugin makes this throw, and the caller then
                        // gets null instead of a partial list.
                        if(plugin.VisualizatorModule.NeedCustomSourcePreview())
                            idList.Add(source.Key);
                    }
                }
                return idList.ToArray();
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting Source ids in showagent.", ex);
                return null;
            }
        }

        public SourceDescription GetSourceDescription(string id)
        {
            try
            {
                SourceDescription sourceDescription = null;
                // The plugin call runs while _commonLock is held. Adds, closes and other queries
                // wait until it returns.
                lock (_commonLock)
                {
                    if (_idToType.ContainsKey(id))
                    {
                        var type = _idToType[id];
                        var plugin = PluginManager.Instance.GetPlugin(type);
                        sourceDescription = plugin.VisualizatorModule.GetSourceDescription(id);
                    }
                }
                // Null when the id is not tracked, for example when the source was never shown or
                // has already closed.
                return sourceDescription;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting source width in showagent.", ex);
                return null;
            }
        }

        public byte[] GetSourceImage(string id)
        {
            try
            {
                byte[] image = null;
                lock (_commonLock)
                {
                    if (_idToType.ContainsKey(id))
                    {
                        var type = _idToType[id];
                        var plugin = PluginManager.Instance.GetPlugin(type);
                        // Null when the id is unknown, and also when the plugin has no preview to
                        // give.
                        image = plugin.VisualizatorModule.GetCustomSourcePreview(id);
                    }
                }
                return image;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error getting source image in showagent.", ex);
                return null;
            }
        }

		#region Запуск и остановка агента

        /// <summary>
        /// Метод приостанавливает работу ShowAgent 
        /// </summary>
        public void CloseShowAgent()
        {
			// Send blocks the caller until the UI thread has run the delegate. It relies on
			// ThreadProc having already assigned the context.
			_backgroundFormApplicationContext.SyncContext.Send(delegate(object state)
			{
				// Application.Exit tells every message loop in the process to end and raises
				// ApplicationExit, which sets IsExited. The check keeps a second close request
				// from running it again.
				if (!_backgroundFormApplicationContext.IsExited)
					Application.Exit();
			}, null);
        }

		#endregion

		#region Операции со всеми источниками

        /// <summary>
        /// Метод добавляет несколько источников для отображения 
        /// </summary>
        /// <param name="sources">Массив метаданных с информацией о загружаемых источниках</param>
        public void AddSources(sourceType[] sources)
        {
            // A null array is ignored. Otherwise each source is shown on its own thread-pool item,
            // so the order and timing of the ShowSource calls is not fixed.
            if (sources == null)
                return;
            foreach (var source in sources)
            {
                ThreadPool.QueueUserWorkItem(AddSourceFromThreadPool, source);
            }
            
        }

        private void AddSourceFromThreadPool(object threadContext)
        {
            var source = (sourceType)threadContext;
            AddSource(source);
        }

		#endregion

        #region Добавление источника

		void VisualizatorModule_SourceShownEvent(object sender, SourceShownEventArgs e)
		{
            // Events with no source id or with a non-positive window handle are dropped before
            // they reach the z-index controller.
            if (e == null || string.IsNullOrEmpty(e.SourceId) || e.WindowHandle.ToInt32()<=0)
                return;
            _zindexController.SetHandle(e.SourceId, e.WindowHandle);
		}

        /// <summary>
        /// Метод добавляет источник для отображния 
        /// </summary>
        /// <param name="source">Метаданные источника</param>
        public void AddSource(sourceType source)
        {
            // Every required field is checked and logged before the result is used, so one log run
            // names all the missing fields at once.
            var valid = true;

            // A source change can cover the drawing form, so the next DrawLine raises it again.
            _isDrawing = false;
            var plugin = PluginManager.Instance.GetPlugin(source.type);

            // With no plugin for the type nothing is shown, but the source still gets a z-index
            // entry at the end of the method.
            if (plugin != null)
            {
                try
                {
                    ISourceMeta sourceMeta = plugin.SourceCreator.CreateSource(source);

					// "application" sources keep the plugin's own PathToDownload and never get a
					// temporary download path.
					bool isFileProtocol = source.type.Equals("application");
					Uri uri;
					try
					{
						uri = new Uri(sourceMeta.ContentURL);
						// A non-file URL on the local host that does not point into a zip is
						// mapped to a local file path and then handled like a file.
						if (!uri.IsFile && NetTools.NetTools.IsLocalHost(uri.Host) && !NetTools.NetTools.IsUriWithZip(uri.OriginalString))
						{
							sourceMeta.PathToDownload = HTTPTools.HTTPTools.UrlToFilepath(uri);
							isFileProtocol = true;
						}
					}
					catch { }

					if (!isFileProtocol)
					{
						// The URL is HTML-decoded before the temp path is derived from it. For
						// example, "a&amp;b" becomes "a&b", so entity-encoded URLs map to the same
						// path as plain ones.
						sourceMeta.ContentURL = System.Web.HttpUtility.HtmlDecode(sourceMeta.ContentURL);
						sourceMeta.PathToDownload = ConfigurationManager.Instance.GeneratePathToTempFile(sourceMeta.ContentURL);
					}

					// The chosen path is copied back onto the source object, because that object,
					// and not sourceMeta, is what ShowSource receives.
					source.pathToDownload = sourceMeta.PathToDownload;

                    if (sourceMeta.ID == null || sourceMeta.ID.Equals(string.Empty))
                    {
                        Logger.Error("Не удается создать источник. Сервер не вернул ID источника. ");
                        valid = false;
                    }
                    if (sourceMeta.Type == null || sourceMeta.Type.Equals(string.Empty))
                    {
                        Logger.Error("Не удается создать источник. Сервер не вернул тип источника");
                        valid = false;
                    }
                    if (!sourceMeta.Size.HasValue)
                    {
                        Logger.Error("Не удается создать источник. Сервер не вернул размер источника");
                        valid = false;
                    }
                    if (!sourceMeta.XYPosition.HasValue)
                    {
                        Logger.Error("Не удается создать источник. Сервер не вернул позицию источника");
                        valid = false;
                    }
                    if (sourceMeta.ContentURL == null)
                    {
                        Logger.Error("Не удается создать источник. Сервер не вернул URL контента.");
                        valid = false;
                    }

                    //HACK FOR JPEG
                    if (valid)
                    {
                        if (source.metainfo != null)
                        {
							try
							{
								// First throws InvalidOperationException when no parameter has
								// this name, so a missing icon is simply skipped. A null parameter
								// array throws a different exception instead, and that one
								// abandons the whole source through the outer handler.
								var icon = source.metainfo.parameter.First(a => a.name.Equals("icon"));
								if (icon != null)
								{
									icon.Value = null;
								}
							}
							catch (InvalidOperationException) {}

							try
							{
								var preview = source.metainfo.parameter.First(a => a.name.Equals("preview"));
								if (preview != null)
								{
									preview.Value = null;
								}
							}
							catch (InvalidOperationException) {}
                        }


                        // The handler is attached again on every successful add. A plugin that has
                        // shown several sources therefore calls it several times per event, and
                        // SetHandle just overwrites the same entry.
                        plugin.VisualizatorModule.SourceShownEvent += VisualizatorModule_SourceShownEvent;
                        // The type is compared without regard to case. The first video source
                        // (count 0 before the increment) hides the drawing form, and later ones
                        // only raise the count.
                        if (sourceMeta.Type.ToLower().Equals("video") || sourceMeta.Type.ToLower().Equals("stream-video"))
                        {
                            int hackVal;
                            lock (_videoDrawingFormHackLock)
                            {
                                hackVal = _videoDrawingFormHack;
                                _videoDrawingFormHack++;
                            }
                            if(hackVal == 0 && _drawingForm != null)
                                _drawingForm.SetInvisible();
                        } 
                        try
                        {
                            plugin.VisualizatorModule.ShowSource(source, plugin.SourceCreator);
                        }
                        catch
                        {
                            // A source that was never shown raises no closed event, so the count
                            // taken above is given back here.
                            if (sourceMeta.Type.ToLower().Equals("video") || sourceMeta.Type.ToLower().Equals("stream-video"))
                            {
                                int hackVal;
                                lock (_videoDrawingFormHackLock) hackVal = --_videoDrawingFormHack;
                                if(hackVal == 0 && _drawingForm != null)
                                    _drawingForm.SetVisible();
                            }
                            // Rethrown so the outer handlers log it. The id is then never added to
                            // either map.
                            throw;
                        }
						// Only downloaded sources get a file entry, which the closed-source
						// handler reads and removes.
						if (!isFileProtocol)
                        {
                            lock (_idToFile) _idToFile[sourceMeta.ID] = sourceMeta.PathToDownload;
                        }
                        // The entry is keyed by the plugin-built ID, not by source.id. Queries and
                        // CloseAllSources therefore use the plugin's id.
                        lock (_commonLock) _idToType[sourceMeta.ID] = sourceMeta.Type;
                    }
                }
                catch (SourceCreationException dataException)
                {
                    Logger.ErrorException("Не удается создать источник. Неверные параметры с сервера.", dataException);
                }
                catch (Exception exception)
                {
                    Logger.ErrorException("Не удается создать источник.", exception);
                }
            }

            // This runs even when there is no plugin or creation failed. It uses source.id and the
            // source's zindex work parameter.
            _zindexController.AddSource(source);
        }

        /// <summary>
        /// Метод закрывает источник отображения 
        /// </summary>
        /// <param name="source">Метаданные источника, который надо выгрузить</param>
        public void CloseSource(sourceType source)
        {
            // Cleared for the same reason as in AddSource.
            _isDrawing = false;
            var plugin = PluginManager.Instance.GetPlugin(source.type);

            if (plugin != null)
            {
                try
                {
                    // The controller entry goes first, so the next timer tick stops ordering this
                    // window even if the plugin's close fails.
                    _zindexController.RemoveSource(source.id);
                    ISourceMeta sourceMeta = plugin.SourceCreator.CreateSource(source);
                    // Map entries and the video count are not touched here. They change only when
                    // the plugin raises its closed event.
                    plugin.VisualizatorModule.CloseSource(sourceMeta.ID);
                }
                catch (SourceCreationException dataException)
                {
                    Logger.ErrorException("Не удается закрыть источник. Неверные параметры с сервера.", dataException);
                }
                catch (CloseSourceException exception)
                {
                    Logger.ErrorException("Не удается закрыть источник.", exception);
                }
            }
        }

        public void CloseAllSources()
        {
            // The controller forgets every source at once, even if some of the plugin closes below
            // fail.
            _zindexController.RemoveAllSources();
            lock (_commonLock)
            {
                foreach (var source in _idToType)
                {
                    // Each failure is caught per source, so one CloseSourceException does not stop
                    // the remaining closes. Other exception types end the loop.
                    try
                    {
                        var plugin = PluginManager.Instance.GetPlugin(source.Value);
                        plugin.VisualizatorModule.CloseSource(source.Key);
                    }
                    catch (CloseSourceException exception)
                    {
                        Logger.ErrorException("Не удается закрыть источник.", exception);
                    }
                }
            }
        }

		#endregion

		#region Вызывается из плагинов для обработки видимого окна

        private void VisualizatorModule_FormClosedEvent(object sender, EventArgs e)
        {
			string filePath = string.Empty;
			// Plugins raise this event with the source id as the sender.
			string id = (string) sender;
            lock (_idToFile)
            {
                // Looked up and removed under the dictionary's own lock, matching the write in
                // AddSource.
                if (_idToFile.ContainsKey(id))
                    filePath = _idToFile[id];
                _idToFile.Remove(id);
            }

            var type = String.Empty;
            lock (_commonLock)
            {
                // For an id that is not tracked, type stays empty and the video count below is
                // left unchanged.
                if (_idToType.ContainsKey(id))
                {
                    type = _idToType[id];
                    _idToType.Remove(id);
                }
            }
            // Mirrors the increment in AddSource. When the count drops back to 0, the last video
            // has closed and the drawing form is shown again.
            if (type.ToLower().Equals("video") || type.ToLower().Equals("stream-video"))
            {
                int hackVal;
                lock (_videoDrawingFormHackLock)
                {
                    _videoDrawingFormHack--;
                    hackVal = _videoDrawingFormHack;
                }
                if(hackVal == 0 && _drawingForm != null)
                    _drawingForm.SetVisible();
            }
        }

		#endregion

        /// <summary>
        /// Метод вызывается при изменении свойств источника, не вызывает перерисовку,
        /// а только меняет их 
        /// </summary>
        /// <param name="source">Объект изменяемых параметров источника</param>
        public void SourceChange(sourceType source)
        {
            _isDrawing = false;
            var plugin = PluginManager.Instance.GetPlugin(source.type);
            if (plugin != null)
            {
                try
                {
                    var sourceMeta = plugin.SourceCreator.CreateSource(source);
                
                    // The controller's z-index changes only when the plugin-built metadata carries
                    // a value. The plugin applies all other changes itself.
                    if(sourceMeta.Zindex != null)
                    {
                        _zindexController.SetZindex(sourceMeta.ID, sourceMeta.Zindex.Value);
                    }
                    plugin.VisualizatorModule.SourceChange(source);
                }
                catch (SourceCreationException dataException)
                {
                    Logger.ErrorException("Не удается изменить источник. Неверные параметры с сервера.", dataException);
                }
                catch (SourceChangeException exception)
                {
                    Logger.ErrorException("Не удается изменить источник.", exception);
                }
            }
        }

		#region Обработчики для потоков

        /// <summary>
        /// Метод, запускает экземпляр класса окна с черным фоном 
        /// и запускает и настраивает агента для работы с сервером 
        /// </summary>
        private void ThreadProc()
        {
            // These have to be set before this thread creates its first form.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            //Прячем панель закрузки
            if (_config.HideTaskbar)
                HideTaskbar.Hide();

            //Устанавливаем курсор в правый нижний угол, чтоыб при скролинге не происходило подсвечивания кнопок
            var screenSize = ScreenResolution.GetScreenSize();
            MoveCursor.MoveCursorToPoint(new Point(screenSize.Width, screenSize.Height));

            //Прячем курсор, если не активен параметр отображения курсора
            if (!_config.ShowMouse)
                Cursor.Hide();

            // Restores the taskbar and cursor that were hidden just above once the application
            // exits.
            Application.ApplicationExit += Application_ApplicationExit;
            _backgroundFormApplicationContext = new MyApplicationContext();
			// Blocks until Application.Exit ends the loop. The cleanup below then runs on this
			// same thread.
			Application.Run(_backgroundFormApplicationContext);

            // The drawing form exists only when drawing is enabled and its thread has created it.
            if (ConfigurationManager.Instance.Configuration.DrawingEnable&&_drawingForm!=null)
            {
                _drawingForm.CloseForm();
            }
            _zindexController.Stop();
            try
            {
                // The matching shutdown for the Init in the constructor. A failure is ignored, as
                // it is there.
                PluginManager.Instance.GetPlugin("videowall").VisualizatorModule.Dispose();
            }
            catch { }
        }

        private void ThreadProcDrawing()
        {
            _drawingForm = new DrawingForm();
            using (_drawingForm)
            {
                // The controller gets the form only once its window handle exists, because the
                // z-order timer reads that handle.
                _drawingForm.HandleCreated += (sender, args) => _zindexController.SetDrawingForm(_drawingForm);

                // The drawing form runs its own loop on this thread. The using block disposes the
                // form when the loop ends.
                Application.Run(_drawingForm);
            }
        }
        private void Application_ApplicationExit(object sender, EventArgs e)
        {

            // Undoes HideTaskbar.Hide and Cursor.Hide from ThreadProc. It is called even when
            // those were not applied.
            HideTaskbar.Show();
            Cursor.Show();
        }

		#endregion

		#region рисование

        /// <summary>
        /// Метод отрисовывает линию
        /// </summary>
        /// <param name="line">Метаданные линии</param>
        public void DrawLine(Persistence.XSD.Command.lineType[] line)
        {
            if (ConfigurationManager.Instance.Configuration.DrawingEnable)
            {
                // The first call after any source add, close or change brings the drawing form
                // back to the top.
                if (!_isDrawing)
                {
                    _drawingForm.SetTopMost();
                }
                if (line != null)
                    foreach (var l in line)
                    {
                        try
                        {
                            // Each line is drawn on its own. A failure is logged and the remaining
                            // lines are still drawn.
                            _drawingForm.DrawLine(l);
                        }
                        catch (Exception e)
                        {
                            Logger.ErrorException("Error while draw line.", e);
                        }
                        // Only a marker stroke, or an eraser stroke that carries points, marks
                        // drawing as active. Other tools leave the next call raising the form
                        // again.
                        if(l.tool.Equals("marker") || (l.tool.Equals("eraser")&&l.point!=null))
                            _isDrawing = true;
                    }
            }
        }

		#endregion

		#region Фоновое изображение

        /// <summary>
        /// Метод, устанавливает для главной формы фоновое изображение 
        /// </summary>
        /// <param name="image">Фоновое изображение</param>
        private void SetBackground(Image image)
        {
            // With the permanent background form enabled, this form is never created.
            if (ConfigurationManager.Instance.Configuration.ShowBackgroundForm)
                return;
            // The image is passed as the Send state and used on the UI thread. The caller waits
            // until it has been applied.
            _backgroundFormApplicationContext.SyncContext.Send(delegate(object state)
            {
                if (_backgroundFormApplicationContext.IsExited)
                    return;
                var bitmap = (Image)state;
                // The form is created the first time an image arrives, and again after
                // ClearBackground has dropped it.
                if (_form == null)
                {
                    _form = new BackgroundForm { WindowState = FormWindowState.Normal };
                    _form.Show();
                }
                _form.SetBackground(bitmap);
            }, image);
        }

        /// <summary>
        /// Метод, очищает фоновое изображение 
        /// </summary>
        private void ClearBackground()
        {
            if (ConfigurationManager.Instance.Configuration.ShowBackgroundForm)
                return;
            _backgroundFormApplicationContext.SyncContext.Send(delegate
                                                                   {
                                                                       if (_backgroundFormApplicationContext.IsExited)
                                                                           return;
                                                                       // The form is closed unless it is already disposed
                                                                       // or closed, then forgotten, so the next image
                                                                       // creates a new one.
                                                                       if (_form != null)
                                                                       {
                                                                       	if (!_form.IsDisposed && !_form.IsClosed)
                                                                       		_form.Close();
                                                                           _form = null;
                                                                       }
                                                                   }, null);
        }

        /// <summary>
        /// Метод, анализирует массив параметров и устанавливает фоновое изображение 
        /// </summary>
        /// <param name="parameterList">Список параметров  </param>
        public void SetBackground(List<parameterType> parameterList)
        {
            try
            {
                // Find returns null when a parameter is missing. Parameter names are matched
                // exactly.
                var png = parameterList.Find(a => a.name.Equals("png"));
                var bas = parameterList.Find(a => a.name.Equals("base"));

                // Both parameters missing or either one missing: nothing changes. Both present
                // with values: the image is loaded. Both present but either value null: the
                // background is cleared.
                if (png != null && bas != null)
                {
                    if (png.Value != null && bas.Value != null)
                    {
                        Image image;
                        // The URL is a plain concatenation, with no separator added. For example,
                        // base "img/" and png "a.png" give "img/a.png".
                        string uri = bas.Value + png.Value;
                        // For a URL that is not HTTP, the cast gives null and the call below
                        // throws, which is logged by the handler at the end.
                        var request = WebRequest.Create(uri) as HttpWebRequest;
                        // Read into memory, as the image needs its stream for as long as it is
                        // shown, and the response is let go.
                        var memory = new System.IO.MemoryStream();
                        using (var response = request.GetResponse())
                            response.GetResponseStream().CopyTo(memory);
                        // The stream is left open because the image is built from it.
                        image = Image.FromStream(memory);
                        SetBackground(image);
                    }
                    else
                    {
                        ClearBackground();
                    }
                }
            }
            catch (Exception e)
            {
                // Download, decode and UI errors all end here. The background is left as it was.
                Logger.ErrorException("Error setting background image.", e);
            }
        }

		#endregion
    }

	#region ENABLE STYLECOP WARNINGS
	
	#pragma warning restore 1591 //Не документированный публичный класс или член класса
	#pragma warning restore 0162 //Обнаружен недостижимый код
	
	#endregion
}
