/*
 * Fetches one URL into memory with a GET request and hands the body bytes to a callback.
 * StartDownload resets the retry counter and sends the first request. Each failure is retried
 * through Redownload, which aborts the previous request before sending an identical one. After the
 * retry limit the callback receives false and null; on success it receives true and response.Data,
 * and the request is then aborted and dropped.
 */
using BestHTTP;
using UnityEngine;
using MMLib;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

namespace BELVOLOR
{
    public class SimpleDownloader
    {
        HTTPRequest m_CurDownloadRequest;
        /// <summary>
        /// Failures since the last StartDownload or success; retries continue while it is at most
        /// 3, so the first request is followed by up to four retries.
        /// </summary>
        int _failCount = 0;
        string m_Url;

        public delegate void DownloadFinishCallback(bool success, byte[] data);
        DownloadFinishCallback OnDownloadFinish;

        public void StartDownload(string url, DownloadFinishCallback callback)
        {
            _failCount = 0;
            m_Url = url;
            OnDownloadFinish = callback;
            
            m_CurDownloadRequest = new HTTPRequest(new System.Uri(m_Url));
            m_CurDownloadRequest.MethodType = HTTPMethods.Get;
            // Eight seconds bounds both the connection and the whole request, so a slow or large
            // response fails and is retried.
            m_CurDownloadRequest.Timeout = new System.TimeSpan(0, 0, 8);
            m_CurDownloadRequest.ConnectTimeout = new System.TimeSpan(0, 0, 8);
            m_CurDownloadRequest.Send();
            m_CurDownloadRequest.Callback = FinishDownload;
        }

        void Redownload()
        {
            Close();

            m_CurDownloadRequest = new HTTPRequest(new System.Uri(m_Url));
            m_CurDownloadRequest.MethodType = HTTPMethods.Get;
            m_CurDownloadRequest.Timeout = new System.TimeSpan(0, 0, 8);
            m_CurDownloadRequest.ConnectTimeout = new System.TimeSpan(0, 0, 8);
            m_CurDownloadRequest.Send();
            m_CurDownloadRequest.Callback = FinishDownload;
        }

        void FinishDownload(HTTPRequest originalRequest, HTTPResponse response)
        {
            if (response == null || !response.IsSuccess)
            {
                MMLogger.Log("download server manifest fail : tring again: " + (response != null ? response.Message : "unknown"));

                if (_failCount <= 3)
                {
                    ++ _failCount;
                    Redownload();
                }
                else
                {
                    if (OnDownloadFinish != null)
					{
						OnDownloadFinish(false, null);
					}
                }

                return;
            }

            _failCount = 0;
            MMLogger.Log("finish downloading: " + m_Url);

            if (OnDownloadFinish != null)
			{
				OnDownloadFinish(true, response.Data);
			}

            Close();
        }

        /// <summary>
        /// Public so a caller can cancel; it also runs before each retry and after a success. Any
        /// exception from Abort is ignored.
        /// </summary>
        public void Close()
        {
            if (m_CurDownloadRequest != null)
            {
                try
                {
                    m_CurDownloadRequest.Abort();
                }
                catch
                {

                }
                m_CurDownloadRequest = null;
            }
        }
    }
}
