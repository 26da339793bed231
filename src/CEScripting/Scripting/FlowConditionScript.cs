/*
 * Template the tests pass to AddDocumentDefault for FlowConditions scripts.
 */
using CEScriptObjects;

public class FlowConditionScript : FlowConditionScriptBase
{
}
