namespace ProjectBuilding.Application;

/// <summary>
///     Перечисление определяет тип внедряемого агента (Параметр в Ninject).
/// </summary>
public enum InjectingAgentType
{
    /// <summary>
    ///     Обозначает агент диспетчера сообщений.
    /// </summary>
    ProjectBuildingMessageDispatcher,

    /// <summary>
    ///     Обозначает агент сервиса генерации кода.
    /// </summary>
    GenerateCodeService
}
