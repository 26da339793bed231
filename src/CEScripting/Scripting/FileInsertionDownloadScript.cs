/*
 * Empty subclass of FileInsertionDownloadScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class FileInsertionDownloadScript : FileInsertionDownloadScriptBase
{
}
