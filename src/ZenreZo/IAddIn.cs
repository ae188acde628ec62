using System;
using MesaUtilities;
using Models;

namespace ZenreZo
{
    /// <summary>
    /// Contract between the add-in and the host document. File size is an int, so a document larger
    /// than int.MaxValue bytes (about 2 GB) cannot be reported. Properties are read and written by
    /// name as strings, so callers convert any other types themselves. SaveTemporaryLocalCopy takes
    /// an optional file name that defaults to null, and it returns the full path of the copy it
    /// writes.
    /// </summary>
    public interface IAddIn
    {
        /// <summary>
        /// Open the file
        /// </summary>
        /// <param name="filePath">Path to the file to open</param>
        void OpenDocument(string filePath);

        /// <summary>
        /// Get the property value for the specified property name
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <returns>Value of the property</returns>
        string GetDocumentCbProperty(string name);

        /// <summary>
        /// Get the date the document was created
        /// </summary>
        /// <returns>Creation date</returns>
        DateTime GetDocumentCreationDate();

        /// <summary>
        /// Get the path to the document
        /// </summary>
        /// <returns>Path to the document</returns>
        string GetDocumentFilePath();

        /// <summary>
        /// Get the size of the document
        /// </summary>
        /// <returns>The number of bytes representing the size of the document</returns>
        int GetDocumentFileSize();

        /// <summary>
        /// Gets a value indicating whether the associated document is read only
        /// </summary>
        /// <returns>True if the document is read only else false</returns>
        bool GetDocumentIsReadOnly();

        /// <summary>
        /// Saves the current active document
        /// </summary>
        /// <returns>Name of the save file</returns>
        string SaveActiveDocument();

        /// <summary>
        /// Sets the value of the specified property name
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="value">Desired value of the property</param>
        void SetDocumentCbProperty(string name, string value);

        /// <summary>
        /// Saves the temporary local copy.
        /// </summary>
        /// <returns>The complete file path of the new file.</returns>
        string SaveTemporaryLocalCopy(string fileName = null);

    }
}
