// Stand-in for Steamworks.NET's EResult, AppId_t, CGameID and the inventory types (written from their callers).
namespace Steamworks
{
    /// <summary>
    /// Three of the real enum's many members, with Steam's values.
    /// </summary>
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultInvalidParam = 8,
        k_EResultPending = 22,
    }

    /// <summary>
    /// m_AppId is internal here, public in Steamworks.NET.
    /// </summary>
    public struct AppId_t
    {
        internal readonly uint m_AppId;

        public AppId_t(uint value)
        {
            this.m_AppId = value;
        }
    }

    /// <summary>
    /// A game ID; for a Steam app it is the app ID.
    /// </summary>
    public struct CGameID
    {
        private readonly ulong m_GameID;

        public CGameID(AppId_t appId)
        {
            this.m_GameID = appId.m_AppId;
        }

        public static explicit operator ulong(CGameID id)
        {
            return id.m_GameID;
        }
    }

    public struct SteamItemDef_t
    {
        public int m_SteamItemDef;

        public SteamItemDef_t(int value)
        {
            this.m_SteamItemDef = value;
        }
    }

    /// <summary>
    /// Lacks the real struct's m_itemId instance field.
    /// </summary>
    public struct SteamItemDetails_t
    {
        public SteamItemDef_t m_iDefinition;
        public ushort m_unQuantity;
        public ushort m_unFlags;
    }

    public struct SteamInventoryResult_t
    {
        public static readonly SteamInventoryResult_t Invalid = new SteamInventoryResult_t(-1);

        private readonly int m_SteamInventoryResult;

        public SteamInventoryResult_t(int value)
        {
            this.m_SteamInventoryResult = value;
        }

        public static bool operator ==(SteamInventoryResult_t x, SteamInventoryResult_t y)
        {
            return x.m_SteamInventoryResult == y.m_SteamInventoryResult;
        }

        public static bool operator !=(SteamInventoryResult_t x, SteamInventoryResult_t y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is SteamInventoryResult_t result && this == result;
        }

        public override int GetHashCode()
        {
            return this.m_SteamInventoryResult;
        }
    }
}
