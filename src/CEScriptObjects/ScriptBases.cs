/*
 * Declares sixteen empty abstract bases, matched one to one by the template classes in
 * CEScripting. A script generated from a template keeps that template's base under its own class
 * name, as the document tests show for ActivityScriptBase and FlowConditionScriptBase.
 */
namespace CEScriptObjects
{
    // The base classes that users' scripts derive from, one for each script folder.
    public abstract class ActivityConditionScriptBase
    {
    }

    public abstract class FlowConditionScriptBase
    {
    }

    public abstract class ConversionScriptBase
    {
    }

    public abstract class ClassificationScriptBase
    {
    }

    public abstract class RulePatternScriptBase
    {
    }

    public abstract class ActivityScriptBase
    {
    }

    public abstract class ActivityErrorScriptBase
    {
    }

    public abstract class SelectionListScriptBase
    {
    }

    public abstract class ExtractionScriptBase
    {
    }

    public abstract class FileImportScriptBase
    {
    }

    public abstract class FieldFormatterScriptBase
    {
    }

    public abstract class LocatorScriptBase
    {
    }

    public abstract class ValidationScriptBase
    {
    }

    public abstract class ZoneSelectionScriptBase
    {
    }

    public abstract class ValidationRuleScriptBase
    {
    }

    public abstract class FileInsertionDownloadScriptBase
    {
    }
}
