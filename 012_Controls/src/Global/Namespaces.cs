// Namespaces that the program's files import; their types are not used here.
namespace ConfigRep { }
namespace ConfigRep.Forms { }
namespace dev { }
namespace KUI { }
namespace PASManage { }
namespace SerialRdrInterface { }
namespace ReaderTepl.Analytics { }
namespace ReaderTepl.ViibratAnalysis { }
namespace ReaderTepl.Dictionaries { }
namespace ReportGenetrator.Patterns { }
namespace BELRINIA.Office.Word { }
