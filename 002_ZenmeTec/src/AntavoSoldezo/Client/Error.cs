/*
 * Carries a failure message and, when it came from an HTTP reply, its status code; the exception
 * constructor leaves StatusCode null.
 */
using System;
using System.Net;

namespace ZenmeTec.AntavoSoldezo.Client
{
    public class Error
    {
        public string Message { get; set; }
        public HttpStatusCode? StatusCode { get; set; }

        public Error(HttpStatusCode? statusCode, string msg)
        {
            StatusCode = statusCode;
            Message = msg;
        }

        public Error(Exception ex)
        {
            Message = ex.Message;
        }
    }
}
