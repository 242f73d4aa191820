namespace CoreNet.Service
{
    public static class LibJson
    {
        /// <summary>
        /// The JSON list of the files an uploader (kind, name) holds is kept in the session; "delAll" empties it.
        /// </summary>
        public static void TransmitJson(HttpContext httpContext, string kind, string name, string action, string id, string fileName, string filePath, string fileSize, string fileType, string maxSize, string extensions, string mode)
        {
            if (action == "delAll")
                httpContext.Session.Remove(kind + "_" + name);
        }
    }
}
