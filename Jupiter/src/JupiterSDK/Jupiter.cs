/*
 * Wraps the device's line-based text command protocol, sending each command through one
 * JupiterConnection started in the constructor and checking each reply for a status suffix. A
 * window is created under an id picked locally, then placed, then optionally bound to an input,
 * and the sequence stops at the first failed reply. Window geometry can be fitted to the detected
 * input size so the input keeps its aspect ratio inside the requested box. Window, channel and
 * size queries parse the reply text directly and fall back to 0, an empty array or false when a
 * reply fails or has an unexpected shape.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jupiter.JupiterSDK
{
    public class Jupiter : IDisposable
    {
        #region private
        /// <summary>
        /// Every command in this class goes through this one connection, so all of them share its
        /// serialized request/reply ordering.
        /// </summary>
        private readonly JupiterConnection _jupiterConnection = new JupiterConnection();
        /// <summary>
        /// GenerateWindowId checks candidate ids against this list and DeleteWindow removes ids
        /// from it; every access is made under a lock on the list itself.
        /// </summary>
        private readonly List<int> _windowIds = new List<int>();
        private readonly Random _windowIdRandom = new Random();
        #endregion

        #region public
        public Jupiter()
        {
            // Blocks for up to five seconds while the connection thread logs in. Commands sent
            // before login succeeds get an empty reply and therefore count as failed.
            _jupiterConnection.Start();
        }

        /// <summary>
        /// Stops the connection if the object is finalized without an explicit Dispose.
        /// </summary>
        ~Jupiter()
        {
            Dispose();
        }
        /// <summary>
        /// Strips the success status, splits the reply on spaces and parses the second of exactly
        /// two tokens as the count. Any other token count, an unparsable value or a failed reply
        /// yields 0.
        /// </summary>
        public int GetChannelCount()
        {
            var response = _jupiterConnection.SendRequest(@"+RGBSys GetChannelRange");
            if (IsResponseOk(response))
            {
                response = response.Replace("=00000000", string.Empty);
                var array = response.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
                var channelCount = 0;
                if (array.Length == 2)
                {
                    int.TryParse(array[1], out channelCount);
                }
                return channelCount;
            }
            return 0;
        }
        /// <summary>
        /// Returns 0 when creating the window, placing it or binding its input fails. An inputId of
        /// 0 or below opens the window without an input.
        /// </summary>
        public int OpenWindow(int inputId, int x, int y, int width, int height)
        {
            var windowId = GenerateWindowId();
            // Each later step runs only while allOk is still true, so the first failed reply skips
            // the remaining steps.
            var allOk = IsResponseOk(_jupiterConnection.SendRequest("+RGBSys NewWindowWithId { " + windowId + " }"));
            allOk = allOk && ChangeWindow(windowId, x, y, width, height);
            if (inputId > 0)
                allOk = allOk && SetWindowInput(windowId, inputId);
            if (allOk)
                return windowId;
            return 0;
        }
        public bool SetWindowInput(int windowId, int inputId)
        {
            // Sends four commands in a fixed order: bind the input, enable automatic timing
            // detection, detect timing, then start. The && stops at the first failed reply.
            var allOk = IsResponseOk(_jupiterConnection.SendRequest("+RGBSys SetChannel { " + windowId + " } " + inputId));
            allOk = allOk && IsResponseOk(_jupiterConnection.SendRequest("+RGBSys SetAutoDetectTiming { " + windowId + " } 1"));
            allOk = allOk && IsResponseOk(_jupiterConnection.SendRequest("+RGBSys DetectTiming { " + windowId + " }"));
            allOk = allOk && IsResponseOk(_jupiterConnection.SendRequest("+RGBSys Start { " + windowId + " }"));
            return allOk;
        }
        public bool ChangeWindow(int windowId, int x, int y, int width, int height)
        {
            // Sends position and size in a single SetState command. The other numbers in it are
            // sent unchanged on every call.
            return IsResponseOk(_jupiterConnection.SendRequest("+Window SetState { { " + windowId + " } 3 41 3105 " + x + " " + y + " " + width + " " + height + " { -1 } }"));
        }
        /// <summary>
        /// With lockAspectRatio, the window is fitted inside the requested box and centred.
        /// Example: a 1000x1000 box at (0,0) with a 1920x1080 input gives a media aspect of 1.78,
        /// which is above 1.0. Scale is 0.5625, height becomes 562, and y becomes (1000-562)/2 =
        /// 219.
        /// </summary>
        public bool ChangeWindow(int windowId, int x, int y, int width, int height, bool lockAspectRatio)
        {
            var resWidth = width;
            var resHeight = height;
            var resX = x;
            var resY = y;
            if (lockAspectRatio)
            {
                int mediaWidth;
                int mediaHeight = 0;
                // If the size query fails or reports a zero dimension, the requested box is used
                // unchanged.
                if (GetInputSize(windowId, out mediaWidth, out mediaHeight))
                {
                    if (mediaWidth > 0 && mediaHeight > 0)
                    {
                        var mediaFrAspect = (double)mediaWidth/mediaHeight;
                        var requiredFrAspect = (double) width/height;
                        double scale = 0;
                        if (mediaFrAspect > requiredFrAspect)
                        {
                            scale = requiredFrAspect/mediaFrAspect;
                            resWidth = width;
                            resHeight = (int) (height*scale);
                            resX = x;
                            resY = y + (height - resHeight)/2;
                        }
                        else
                        {
                            // Here the input is narrower than the box, so it is fitted to the box
                            // height. For a 1000x500 box and a 1024x768 input, the aspects are
                            // 1.33 against 2.0 and scale is 0.667. Width becomes (int)666.7 = 666
                            // and x becomes (1000-666)/2 = 167.
                            scale = mediaFrAspect/requiredFrAspect;
                            resHeight = height;
                            resWidth = (int) (width*scale);
                            resY = y;
                            resX = x + (width - resWidth)/2;
                        }
                    }
                }
            }
            return ChangeWindow(windowId, resX, resY, resWidth, resHeight);
        }
        public bool DeleteWindow(int windowId)
        {
            // The id leaves the local list before the delete command is sent, whatever the device
            // replies.
            lock (_windowIds)
            {
                _windowIds.Remove(windowId);
            }
            return IsResponseOk(_jupiterConnection.SendRequest("+WinServer DeleteWindow {" + windowId + "}"));
        }
        public int[] GetWindowIds()
        {
            var response = _jupiterConnection.SendRequest("+RGBSys QueryAllWindows");
            var ids = new List<int>(); 
            if (IsResponseOk(response))
            {
                // Matches two opening braces followed by a 1–8 digit number and a closing brace.
                // The braces are then stripped and int.TryParse ignores the remaining whitespace.
                // A zero or unparsable id is skipped.
                var reg = new Regex(@"{\s*{\s*\d{1,8}\s*}", RegexOptions.IgnoreCase);
                for (var m = reg.Match(response); m.Success; m = m.NextMatch())
                {
                    int id = 0;
                    int.TryParse(m.Groups[0].Value.Replace("{", string.Empty).Replace("}", string.Empty), out id);
                    if (id != 0)
                        ids.Add(id);
                }
                return ids.ToArray();
            }
            return new int[0];
        }

        public void DeleteAllWindows()
        {
            // Uses the device's window list rather than the local one, so windows this instance
            // never opened are deleted too.
            int[] windowIds = GetWindowIds();
            foreach (var id in windowIds)
                DeleteWindow(id);
        }

        public bool GetInputSize(int windowId, out int width, out int height)
        {
            // Both outputs start at zero, so a failed query leaves 0x0.
            width = height = 0;
            var response = _jupiterConnection.SendRequest("+RGBSys GetInputSize { " + windowId + " }");
            if (IsResponseOk(response))
            {
                response = response.Replace("=00000000", string.Empty)
                    .Replace("{", string.Empty)
                    .Replace("}", string.Empty)
                    .Trim();
                var array = response.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
                // True is returned for any two tokens, even when parsing fails and leaves zeros,
                // so callers check that both values are positive.
                if (array.Length == 2)
                {
                    int.TryParse(array[0], out width);
                    int.TryParse(array[1], out height);
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region implementation
        public void Dispose()
        {
            _jupiterConnection.Stop();
        }
        #endregion

        #region private
        private bool IsResponseOk(string response)
        {
            // Either status suffix counts as success. An empty reply, as returned while not logged
            // in, counts as failure.
            return response.Contains("=00000000") || response.Contains("=00000001");
        }

        private int GenerateWindowId()
        {
            var nextId = 0;
            lock (_windowIds)
            {
                do
                {
                    // The upper bound of Random.Next is exclusive, so ids fall in 1..9998. The
                    // loop draws again whenever the id is already in _windowIds.
                    nextId = _windowIdRandom.Next(1, 9999);
                } while (_windowIds.Contains(nextId));
            }
            return nextId;
        }
        #endregion
    }
}
