/*
 * Declares the contract for a capture card wrapper: list and refresh inputs, read an input's
 * format and status by order ID, attach it to a window or detach it, grab previews, read the color
 * key and close.
 */
using System;
using System.Collections.Generic;

namespace Matrox.MatroxAPIInterop
{
    public interface IMatroxApi
    {
        List<Input> GetInputs();
        void RefreshInputsInfo();
        void CallApiFunc();
        void GetFormat(uint orderInputID, ref uint streamFormat);
        bool StreamStatus(uint orderInputID);
        uint ConnectForm(uint orderInputId, int formHandle, out bool connectionSuccess);
        int OnDisable(uint orderInputId, IntPtr hWnd);
        void Close();
        void InitializeInputID();
        Dictionary<uint, System.Drawing.Bitmap> GetPreviews(uint[] streamIds);
        System.Drawing.Color GetMatroxColor();
    }
}
