// Stand-in for the Box2DX 2D physics library: namespaces the scripts import but take no types from.
namespace Box2DX.Multiphase { internal static class NamespaceMarker { } }
namespace Box2DX.Dynamics.Joints { internal static class NamespaceMarker { } }
namespace Box2DX.Dynamics.Contacts { internal static class NamespaceMarker { } }
