/*
 * Empty subclass of FileImportScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class FileImportScript : FileImportScriptBase
{
}
