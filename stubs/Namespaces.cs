// Namespaces of the unavailable libraries that the scripts import but take nothing from: declared empty.
namespace Coffee.UIParticle { }
namespace RavingBots.MultiInput { }
namespace org.ElvoMex.Tools.Anims.AnimCore { }
namespace org.ElvoMex.Extensions.WebGameStorage.Models { }
namespace RocketGame.Game.MiniRoundGame { }
namespace RocketFootball.Game.GameField { }
namespace SolreTec.Common.Game.Common.Animation { }
namespace SolreTec.Common.GameComponents.GameControllers { }
namespace SolreTec.Common.GameComponents.GameEvent.Popup { }
namespace SolreTec.Common.GameComponents.GameEvent.UIPopup.PopupStat.PayTable { }
namespace SolreTec.Common.GameComponents.GameEvent.UIPopup.PopupStat.UI.UiItemData { }
namespace SolreTec.Common.GameComponents.UI.BackController { }
