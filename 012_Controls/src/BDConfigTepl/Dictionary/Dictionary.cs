using System;

namespace BDConfigTepl.Dictionary
{
    /// <summary>
    /// Справочники базы данных конфигурации.
    /// </summary>
    public class DictionariesNode : NodeConfig
    {
        public NodeConfig TypesConnect;
        public TypesPlaceNode TypesPlace;
        public NodeConfig TypesResource;
        public TypesDeviceNode TypesDevice;
        public AnalyticsParametersNode AnalyticsParameters;
    }

    public class TypesDeviceNode : NodeConfig
    {
        public string GetDevName(int id) => throw new NotImplementedException();
    }

    public class TypeDevice : NodeConfig
    {
    }

    public class TypesPlaceNode : NodeConfig
    {
        public NodeConfig NewTypePlace() => throw new NotImplementedException();
    }

    public class TypePlaceNode : NodeConfig
    {
    }

    public class TypePlaceAdditionProperties : NodeConfig
    {
        public NodeConfig NewPropertyTypePlace() => throw new NotImplementedException();
    }

    public class TypesSensor : NodeConfig
    {
        public NodeConfig NewTypeSensor() => throw new NotImplementedException();
    }

    public class TypeResource : NodeConfig
    {
        public NodeConfig[] TypeResourceGroups;
    }

    public class TypeResourceGroup : NodeConfig
    {
        public NodeConfig[] TypeResourceParameter;
    }

    public class TypeResourceParameter : NodeConfig
    {
    }
}
