/*
 * Contract for a client of one platform's print component: check the connection within a timeout,
 * restart the component, print, query results and set printer config for an ERP session, and map a
 * state string to PrintResultStatus.
 */
using EltaRia.Core;
using EltaRia.Data;
using SuperWebSocket;
using System;

namespace EltaRia.Interface
{
    /// <summary>
    /// 平台打印组件的客户端
    /// </summary>
    public interface IPrint : IDisposable
    {
        bool IsConnect(int timeOut);
        bool RestartPlatApp();
        PrintResponse Print(WebSocketSession session, PrintRequest request);
        PrintResultStatus JudgePrintComplete(string state);
        GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request);
        SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request);
    }
}
