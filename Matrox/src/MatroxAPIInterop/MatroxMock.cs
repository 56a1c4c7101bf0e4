/*
 * Implements IMatroxApi with fixed answers and no device behind it. ConnectForm always reports
 * success and hands out stream ids from a counter shared by all instances. GetInputs builds four
 * available inputs, 600 wide and 800 high, with ID and OrderID 0 to 3. GetPreviews returns a blank
 * bitmap for each requested id. The refresh, format, initialisation, close and call methods do
 * nothing, and StreamStatus and OnDisable return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Matrox.MatroxAPIInterop
{
    class MatroxMock : IMatroxApi
    {
        /// <summary>
        /// Static, so ids keep rising across every instance; it starts at 0, so the first
        /// ConnectForm returns 1.
        /// </summary>
        private static uint _currentStreamId;

        public Color GetMatroxColor()
        {
            return Color.Violet;
        }

        public uint ConnectForm(uint orderInputId, int formHandle,  out bool connectionSuccess)
        {
            connectionSuccess = true;
            // Pre-increments the counter and returns the new value, so successive calls give 1, 2,
            // 3.
            return (_currentStreamId = ++_currentStreamId);
        }


        public List<Input> GetInputs()
        {
            return new List<Input>
            {
                new Input { Available = true, Height = 800, ID = 0, OrderID = 0, Width = 600},
                new Input { Available = true, Height = 800, ID = 1, OrderID = 1, Width = 600},
                new Input { Available = true, Height = 800, ID = 2, OrderID = 2, Width = 600},
                new Input { Available = true, Height = 800, ID = 3, OrderID = 3, Width = 600}
            };
        }

        public void RefreshInputsInfo()
        {
        }

        public void GetFormat(uint orderInputID, ref uint streamFormat)
        {
        }

        public bool StreamStatus(uint orderInputID)
        {
            return true;
        }

        public void InitializeInputID()
        {
        }

        public void CallApiFunc()
        {
        }

        public void Close()
        {
        }

        public Dictionary<uint, Bitmap> GetPreviews(uint[] streamIds)
        {
            var result = new Dictionary<uint, Bitmap>();
            foreach (uint id in streamIds)
            {
                // Keys are the requested ids, so a repeated id keeps one entry; each bitmap is 800
                // wide and 600 high, unlike the input sizes above.
                result[id] = new Bitmap(800, 600);
            }

            return result;
        }

        public int OnDisable(uint orderInputId, IntPtr hWnd)
        {
            return 0;
        }
    }
}
