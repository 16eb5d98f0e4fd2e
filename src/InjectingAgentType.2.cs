/*
 * Names two agent kinds; with no explicit values they number 0 and 1.
 */
namespace ProjectBuilding.Application;

public enum InjectingAgentType { ProjectBuildingMessageDispatcher, GenerateCodeService }
