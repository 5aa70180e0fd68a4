using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using UnityEngine;

using BRANOLIO.Extensions.UnityEngine;
using BRANOLIO.Extensions.System.Collections.ObjectModel;
using BRANOLIO.Util;
using BRANOLIO.Util.Security;


/// <summary>
/// The question members below (RetrieveNextQuestion, RetrieveNumberOfQuestions,
/// RetrieveCorrectAnswer, ResetQuestionRepository) all work from _questions and _correctAnswers,
/// which only DownloadQuestions fills. The remaining members are independent request wrappers that
/// share only the stored credentials, the base URL and the platform code.
/// </summary>
public class QuizlyBackend : IQuestionRepository
{
	// Callback delegates
	public delegate void OnAccountCreationError(string email, JsonError error);
	public delegate void OnAddedGames(int numgames, bool transactionInProgress);
	public delegate void OnAddedGamesError(JsonError error);
	public delegate void OnAvailableGamesError(JsonError error);
	public delegate void OnAvailableGamesInformationError(JsonError error);
	/// <summary>
	/// This is the single result of GetAvailableGamesInformation. It combines the game count and
	/// refill transaction flag from GetAvailableGames, the wait from GetTimeToGame, and the status,
	/// duration and transaction flag from GetDoubleGames.
	/// </summary>
	public delegate void OnAvailableGamesInformationRetrieved(int availableGames, int timeToNextGame,
        DoubleGamesStatus doubleGamesStatus, long doubleGamesDuration, bool refillTransactionInProgress, bool doubleGamesTransactionInProgress);
    public delegate void OnAvailableGamesRetrieved(int availableGames, bool transactionInProgress);
    public delegate void OnBonusAndAchievementsError(JsonError error);
    public delegate void OnBonusAndAchievementsRetrieved(BonusAndAchievementsProgress bonusAndAchievements);
    public delegate void OnCalendarError(JsonError error);
    public delegate void OnCalendarRetrieved(CalendarInformation calendar);
     public delegate void OnCoinInfoComplete(object data);
    public delegate void OnCoinInfoError(JsonError error);
    public delegate void OnConnectionInformationError(JsonError error);
    public delegate void OnConnectionInformationSent();
    public delegate void OnDeviceIdError(string deviceId, JsonError error);
    public delegate void OnDeviceIdUpdated(string deviceId);
    public delegate void OnDisconnectedFromGroup(string group);
    public delegate void OnDisconnectedFromGroupError(string group, JsonError error);
    public delegate void OnDoubleGamesRefundError(JsonError error);
    public delegate void OnDoubleGamesRefunded(int nummaxgames);
    public delegate void OnDoubledGames(int nummaxgames, bool transactionInProgress);
    public delegate void OnDoubledGamesError(JsonError error);
    public delegate void OnExchangedGamesBetweenUsers();
    public delegate void OnExchangedGamesBetweenUsersError(JsonError error);
    public delegate void OnFacebookAccountError(string oAuth, JsonError error);
    public delegate void OnFacebookAccountSet(string oAuth, string username, string email, string avatarUrl);
    public delegate void OnFacebookConnectionError(string oAuth, JsonError error);
    public delegate void OnGetNumberOfCoinsComplete(int coinsTotal);
    public delegate void OnGetNumberOfCoinsError(JsonError error);
    public delegate void OnGotDoubleGames(DoubleGamesStatus status, long time, bool transactionInProgress);
    public delegate void OnGotDoubleGamesError(JsonError error);
    public delegate void OnGotTimeToGame(int time);
    public delegate void OnGotTimeToGameError(JsonError error);
    public delegate void OnJoinedToGroup(string group);
    public delegate void OnJoinedToGroupError(string group, JsonError error);
    public delegate void OnLinkAccount(bool isFacebook, bool isAlready);
    public delegate void OnLinkAccountError(JsonError error);
    public delegate void OnLogin(string nickname, string avatarUrl, int teamId, bool hasFacebook, bool enableNotifications, bool guest);
    public delegate void OnLoginError(JsonError error);
    public delegate void OnMatchInformationError(JsonError error);
    public delegate void OnMatchInformationRetrieved(MatchInformation info, bool pendingPredictionResults);
    public delegate void OnNotificationChangeError(JsonError error);
    public delegate void OnNotificationChanged();
    public delegate void OnPasswordChangeError(JsonError error);
    public delegate void OnPasswordChanged();
	public delegate void OnPasswordReset(string email);
	public delegate void OnPasswordResetError(string email, JsonError error);
	public delegate void OnPredictionResultError(JsonError error);
    public delegate void OnPredictionResultRetrieved(ScorePredictionResult result);
	public delegate void OnProductInfoComplete(object data);
    public delegate void OnProductInfoError(JsonError error);
    public delegate void OnPurchaseProductComplete(object data); 
    public delegate void OnPurchaseProductError(JsonError error);
    public delegate void OnQuestionsDownloaded();
	public delegate void OnQuestionsDownloadError(JsonError error);
	public delegate void OnRanking(GeneralRanking ranking);
	public delegate void OnRankingError(JsonError error);
	public delegate void OnRankingSummary(RankingSummary summary);
    public delegate void OnRankingSummaryError(JsonError error);
    public delegate void OnRepeatedPetitions(int TimeToNext, bool transactionInProgress);
    public delegate void OnRepeatedPetitionsError(JsonError error);
    public delegate void OnResetGames();
    public delegate void OnResetGamesError(JsonError error);
    public delegate void OnScoreError(QuizScore score, JsonError error);
    public delegate void OnScorePredictionError(ScorePrediction prediction, JsonError error);
    public delegate void OnScorePredictionSent(ScorePrediction prediction);
    public delegate void OnScoreSent(QuizScore score, QuizScoreResponse response);
    public delegate void OnSearchGroup(string search, ReadOnlyCollection<GroupRankingDescription> groups);
    public delegate void OnSearchGroupError(string search, JsonError error);
	public delegate void OnSendCoinInfoComplete(int coinsTotal);
    public delegate void OnSendCoinInfoError(JsonError error);
    public delegate void OnSettedPost();
    public delegate void OnSettedPostError(JsonError error);
    public delegate void OnTeamError(int teamId, JsonError error);
    public delegate void OnTeamUpdated(int teamId);
    public delegate void OnUserInformationError(JsonError error);
    public delegate void OnUserInformationRetrieved(string username, string email, string avatar,
                                                    bool hasPassword, bool hasFacebook, bool notificationsEnabled);
    public delegate void onPurchaseComplete(PurchasableProduct product, Dictionary<string, object> json);
    public delegate void onPurchaseError(JsonError error);

    // Backend properties and variables
	protected IBackendRPC _rpc;
	/// <summary>
	/// Every endpoint path is appended to this value by plain string concatenation. A base ending
	/// in "/" therefore produces "//" in every request URL, because all the paths below begin with
	/// a slash.
	/// </summary>
	protected string _url;
    //new. cliente version
    protected string m_Version;
    //new  nom del producte 
    protected string m_Product;
    //new. id del dispositiu per a fer els push notificacions
    protected string m_DeviceId;
    //new. plataforma ios/android
    protected string m_Platform;

	/// <summary>
	/// Position of the next question that RetrieveNextQuestion hands out. It only moves forward,
	/// and only ResetQuestionRepository sets it back to 0; DownloadQuestions does not touch it, so
	/// a fresh batch downloaded without a reset is read from the old position.
	/// </summary>
	protected int _nextQuestion;

	protected LocalStorage _localStorage;
	/// <summary>
	/// Holds the shuffled questions from the last successful download. It is null before any
	/// download and after a failed one, and the retrieval coroutines treat null as the signal to
	/// download again.
	/// </summary>
	protected List<IQuizQuestion> _questions;
	/// <summary>
	/// Runs parallel to _questions: entry i is the index of the correct answer inside the shuffled
	/// answer list of question i.
	/// </summary>
	protected List<int> _correctAnswers;

	/// <summary>
	/// Seeded from the current tick count. The (int) cast keeps only the low 32 bits of the 64-bit
	/// tick value in C#'s default unchecked context. The generator is used only to shuffle answers
	/// in DownloadQuestions.
	/// </summary>
	protected IRandom _random = new BRANOLIO.Util.Random( (int)DateTime.Now.Ticks );

    /// <summary>
    /// Game id taken from the "IDGame" field of the last downloaded batch. The value is written
    /// inside the per-question loop, so a batch with no questions leaves the previous id in place.
    /// </summary>
    public int QuizId { get; protected set; }

	public bool m_Adds { get; set; }

	// Backend construction
	public QuizlyBackend(string baseUrl, LocalStorage localStorage, IBackendRPC rpc, string version, string product)
	{
		// The constructor requires baseUrl and version to be non-empty and localStorage and rpc to
		// be non-null. product is stored without any check, so it may be null.
		if (string.IsNullOrEmpty(baseUrl))
		{
			throw new ArgumentNullException("baseUrl");
		}

		if (localStorage == null)
		{
			throw new ArgumentNullException("localStorage");
		}

		if (rpc == null)
		{
			throw new ArgumentNullException("rpc");
		}

        if (string.IsNullOrEmpty(version))
        {
            throw new ArgumentNullException("version");
        }

		_url = baseUrl;
		_localStorage = localStorage;
		_rpc = rpc;
        m_Version = version;
        m_Product = product;

		// Maps the running Unity platform to the string code that CreateAccount, both Login
		// overloads and SetFacebookAccount send as "platform". The code is computed once here, and
		// a platform not matched below keeps the default.
		string l_Platform = "19"; //default;

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			l_Platform = "1";
		}
		else if (Application.platform == RuntimePlatform.BB10Player)
		{
			l_Platform = "2";
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			l_Platform = "3";
		}
		else if (Application.platform == RuntimePlatform.WindowsWebPlayer)
		{
			l_Platform = "4";
		}
		else if (Application.platform == RuntimePlatform.WP8Player)
		{
			l_Platform = "5";
		}
		else if (Application.platform == RuntimePlatform.MetroPlayerARM
                || Application.platform == RuntimePlatform.MetroPlayerX64
                || Application.platform == RuntimePlatform.MetroPlayerX86
                || Application.platform == RuntimePlatform.WindowsPlayer)
		{
			// The three Metro architectures and the Windows standalone player all share this one
			// code.
			l_Platform = "6";
		}

		m_Platform = l_Platform;

	}

	// Server API endpoint paths
	protected static readonly string API_Calendar = "/profile/getCalendar";
	/// <summary>
	/// Relative endpoint paths that the methods join onto _url. API_Facebook_Connection and
	/// API_Login are both "/login", and SetFacebookAccount and LinkAccout both post to
	/// API_SetFacebookAccount. The coin, booster and PurchasableProduct methods build their paths
	/// inline instead of using these fields.
	/// </summary>
	protected static readonly string API_CreateAccount = "/register";
    protected static readonly string API_DisconnectFromGroup = "/rankings/deleteTagUser";
    protected static readonly string API_Facebook_Connection = "/login";
    protected static readonly string API_GetAvailableGames = "/profile/getNumGames";
    protected static readonly string API_GetTimeToGame = "/profile/getTimeToGame";
    protected static readonly string API_GetDoubleGames = "/profile/getDoubleGames";
    protected static readonly string API_AddGames = "/profile/addGames";
    protected static readonly string API_RepeatPetitions = "/profile/checkTimeBetweenPurchase";
    protected static readonly string API_ExchangeGamesBetweenUsers = "/profile/exchangeGamesBetweenUsers";
    protected static readonly string API_DoubleGames = "/profile/doubleGames";
    protected static readonly string API_DoubleGamesRefund = "/profile/refundDoubleGames";
    protected static readonly string API_SetPost = "/profile/setPost";
    protected static readonly string API_GetMatchInformation = "/prognosisofmatches/getprognosis";
    protected static readonly string API_GetPredictionResult = "/profile/returnPuntuationPrognosis";
    protected static readonly string API_GetQuestions = "/questions/get";
    protected static readonly string API_GetUserInformation = "/profile/optionsUser";
    protected static readonly string API_GetUserTag = "/rankings/getTagUser";
    protected static readonly string API_JoinToGroup = "/rankings/setUserInTag";
    protected static readonly string API_Login = "/login";
    protected static readonly string API_RankingCreateTag = "/setNewTag";
	protected static readonly string API_Ranking = "/rankings/getGeneralRanking";
    protected static readonly string API_RankingSummary = "/rankings/getRankingNormalized";
    protected static readonly string API_RankingSummaryDailyTop3 = "/rankings/get3BestDailyScores";
    protected static readonly string API_RankingMain = "/rankings/get_main_ranking";
    protected static readonly string API_RetrieveBonusAndAchievements = "/rankings/getUserAwards";
	protected static readonly string API_ResetPassword = "/profile/resetPassword";
    protected static readonly string API_SendConnectionInformation = "/firstconnection/dailyConnection";
	protected static readonly string API_SendScore = "/questions/saveGameInfo";
    protected static readonly string API_SendScorePrediction = "/prognosisofmatches/setprognosis";
    protected static readonly string API_SearchGroup = "/rankings/getTag";
    protected static readonly string API_SetFacebookAccount = "/register/link";
    protected static readonly string API_SetNotifications = "/profile/setUserNotifications";
    protected static readonly string API_SetPassword = "/profile/changePasswordUser";
    protected static readonly string API_UpdateDeviceId = "/profile/setDeviceID";
    protected static readonly string API_UpdateTeam = "/profile/setTeam";
    protected static readonly string API_ResetGames = "/profile/resetGames";

    protected static readonly string API_GetAllCoins = "http://backend.example/index.php/pack/getAll";

    // Json keys
    protected static readonly string RootJsonProperty = "questions";
	/// <summary>
	/// RootJsonProperty and QuestionsJsonProperty have the same text because DownloadQuestions
	/// reads a nested shape. data["questions"] is an object, and that object holds its own
	/// "questions" list next to the "IDGame" field.
	/// </summary>
	protected static readonly string QuestionsJsonProperty = "questions";
	protected static readonly string CorrectAnswerJsonProperty = "correct_answer";
	protected static readonly string QuizIdJsonProperty = "IDGame";

    /// <summary>
    /// Stores the push device id that CreateAccount, both Login overloads and SetFacebookAccount
    /// send as "deviceid". Call it before those methods, or their payloads carry null. The id is
    /// also written to the Unity log at error level.
    /// </summary>
    public void SetDeviceId(string deviceId)
    {
        Debug.LogError("Device ID---------------------------------");
        m_DeviceId = deviceId;
        Debug.LogError(m_DeviceId);
    }

    // Notification customization
    public IEnumerator ChangeNotifications(bool enabled, OnNotificationChanged onComplete, OnNotificationChangeError onError)
    {
        // The stored user id and shared key are used twice: in the payload, and as the second and
        // third arguments to Invoke. Most authenticated calls below repeat this pattern.
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;
        // The flag is sent as the text from bool.ToString, that is "True" or "False", not as a
        // number.
        l_Json["notifications"] = enabled.ToString();

        string l_Url = _url + API_SetNotifications;

        // Unlike the dictionary handlers elsewhere, this success delegate takes a List<object>,
        // and it ignores what the response contains. Only an exception thrown by onComplete itself
        // reaches the catch.
        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(List<object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError,
                        l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
            delegate(JsonError error)
            {
                if (onError != null)
                {
                    onError(error);
                }
            }).BeginCoroutine();
    }

    // Password customization
    public IEnumerator ChangePassword(string newPassword, OnNotificationChanged onComplete, OnNotificationChangeError onError)
    {
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;
        // The new password is sent as given; nothing here checks it for null or emptiness. This
        // method reuses the notification delegate types for its callbacks.
        l_Json["password"] = newPassword;

        string l_Url = _url + API_SetPassword;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(List<object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError,
                        l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate (JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    // Calendar bonus

    // Backend methods
    public IEnumerator GetCalendarInformation(OnCalendarRetrieved onComplete, OnCalendarError onError)
    {
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        string l_Url = _url + API_Calendar;

        // All parsing is left to CalendarInformation.FromJson; any exception it throws is reported
        // through onError as UnknownError.
        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete(CalendarInformation.FromJson(data));
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

	// Facebook connection
    public virtual IEnumerator ConnectWithFacebook(string oAuth, OnLogin onComplete, OnFacebookConnectionError onError)
    {
    
		// The Facebook login payload carries the token, the language, the timezone offset and the
		// adds setting. It carries no user id, because the stored one is about to be cleared.
		Dictionary<string, object> l_Json = new Dictionary<string, object>();
		l_Json["fbtoken"] = oAuth;
		// ToPhpLanguage turns a culture name such as "es-ES" into "es_ES". A name without exactly
		// one hyphen is sent as null.
		l_Json["lang"] = ToPhpLanguage(Localization.language);
		// UTC offset in seconds, sent as a double: UTC+01:00 gives 3600.0 and UTC-05:00 gives
		// -18000.0. It is taken for the current moment, so it includes daylight saving if that is
		// in effect when the call is made.
		l_Json["timezone"] = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalSeconds;
		// The adds setting is read from local storage here, before LogOut runs, so the payload
		// reflects storage as it was before that call.
		l_Json["adds"] = this._localStorage.GetAddsSettings();

		// LogOut calls DeleteAll(false) on local storage. It runs after the payload is built and
		// before the request is sent.
		this.LogOut();

		string l_Url = _url + API_Facebook_Connection;

		// Null user id and key: this request is sent without stored credentials, and the response
		// supplies new ones.
		yield return this._rpc.Invoke(l_Url,  null, null , l_Json, delegate(Dictionary<string, object> data)
		{
			try
			{

				// The secret key in the response is optional. If it is missing or null, the empty
				// catch swallows the exception, storage keeps whatever key it holds, and the login
				// continues.
				try
				{
					//new llevo el secret key. Debe haber sido un error nuestro pasado
					this._localStorage.SetSharedKey(data["secretkey"].ToString());
				}
				catch
				{
				}

				// userid, by contrast, is required: a missing entry throws to the outer catch and
				// onError, even though a secret key may already have been stored.
				this._localStorage.SetUserId(data["userid"].ToString());
                
				string l_Username;
				try
				{
					l_Username = (string)data["nickname"];
				}
				catch
				{
					l_Username = null;
				}

				string l_AvatarUrl;
				try
				{
					// Every "\/" in the avatar text becomes "/", so "img\/a.png" becomes
					// "img/a.png". A missing or non-string avatar gives null.
					l_AvatarUrl = ((string)data["avatar"]).Replace("\\/", "/");
				}
				catch
				{
					l_AvatarUrl = null;
				}

				int l_TeamId;
				try
				{
					// The team id is parsed from the value's text: "7" gives 7, while a missing
					// key, a null value or non-numeric text such as "x" gives -1.
					l_TeamId = Int32.Parse(data["teamID"].ToString());
				}
				catch
				{
					l_TeamId = -1;
				}

                bool l_EnableNotifications;
                try
                {
                    // Any positive integer turns notifications on, and "0" or a negative value
                    // turns them off. A missing or unparseable value leaves them on.
                    l_EnableNotifications = Int32.Parse(data["notifications"].ToString()) > 0;
                }
                catch
                {
                    l_EnableNotifications = true;
                }

				// The username and avatar are stored even when they are null.
				this._localStorage.SetUsername(l_Username);
				this._localStorage.SetAvatarUrl(l_AvatarUrl);

				if (onComplete != null)
				{
                    // On this path hasFacebook is always true and guest is always false; the team
                    // id and notifications come from the parsing above.
                    onComplete(l_Username, l_AvatarUrl, l_TeamId, true, l_EnableNotifications, false);
				}
			}
			catch (Exception exception)
			{
				if (onError != null)
				{
                    onError(oAuth, new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
				}
			}
		},
		delegate(JsonError error)
		{
			if (onError != null)
			{
				onError(oAuth, error);
			}
		}).BeginCoroutine();
	}

	/// <summary>
	/// Returns the raw response dictionary, typed as object, through onComplete. There is no try
	/// block and no null check, so both callbacks must be non-null. The user id goes under
	/// "User_Id", not the "userid" key used by the profile endpoints.
	/// </summary>
	public virtual IEnumerator GetCoinsInfo(OnCoinInfoComplete onComplete, OnCoinInfoError onError)
	{
        Debug.Log("TestAlex");
		Dictionary<string, object> l_Json = new Dictionary<string, object>();
		l_Json["User_Id"] = this._localStorage.GetUserId();

		string l_EncryptionKey = _localStorage.GetSharedKey();
	
		yield return this._rpc.Invoke(_url + "/pack/getAll", this._localStorage.GetUserId() , l_EncryptionKey , l_Json, delegate(Dictionary<string, object> data)
		{
			onComplete(data);
		},
		delegate(JsonError error)
		{
			onError(error);
		}).BeginCoroutine();
	}

	/// <summary>
	/// Same shape as GetCoinsInfo but against the booster list. An RPC error is also written to the
	/// Unity log before onError is called.
	/// </summary>
	public virtual IEnumerator GetProductsInfo(OnProductInfoComplete onComplete, OnProductInfoError onError)
	{
	
		Dictionary<string, object> l_Json = new Dictionary<string, object>();
		string l_EncryptionKey = _localStorage.GetSharedKey();
		
		l_Json["User_Id"] = this._localStorage.GetUserId();
		
		yield return this._rpc.Invoke(_url + "/booster/getAll", this._localStorage.GetUserId() , l_EncryptionKey , l_Json, delegate(Dictionary<string, object> data)
		{
			onComplete(data);
		
		},
		delegate(JsonError error)
		{
			Debug.LogError("Error: " + error.Error);
			onError(error);
		}).BeginCoroutine();
	}

	/// <summary>
	/// Reports a coin-pack purchase by sending the pack id and store receipt, and passes the new
	/// coin total to onComplete.
	/// </summary>
	public virtual IEnumerator SendPurchaseInfo( string purchaseId, string receipt, OnSendCoinInfoComplete onComplete, OnSendCoinInfoError onError)
	{
	
		Dictionary<string, object> l_Json = new Dictionary<string, object>();
		string l_EncryptionKey = _localStorage.GetSharedKey();
		
		l_Json["User_Id"] = this._localStorage.GetUserId();
		l_Json["Pack_Id"] = purchaseId;
		l_Json["Receipt"] = receipt;
		
		yield return this._rpc.Invoke(_url + "/pack/setBuy", this._localStorage.GetUserId() , l_EncryptionKey , l_Json, delegate(Dictionary<string, object> data)
		{
			// Coins_Total must be present and be integer text: "250" gives 250. There is no try
			// block here, so a missing or non-numeric value throws out of this handler instead of
			// reaching onError.
			Int32 l_CoinInfo = Int32.Parse(data["Coins_Total"].ToString());
			Debug.Log("Coins: " +l_CoinInfo);
			onComplete(l_CoinInfo);
		
		},
		delegate(JsonError error)
		{
			Debug.LogError("Error: " + error.Error);
			onError(error);
		}).BeginCoroutine();
	}

	/// <summary>
	/// Buys a booster by id and passes the raw response dictionary to onComplete. This overload is
	/// separate from the PurchaseProduct that takes a PurchasableProduct.
	/// </summary>
	public virtual IEnumerator PurchaseProduct( string productId,  OnPurchaseProductComplete onComplete, OnPurchaseProductError onError)
	{
	
		Dictionary<string, object> l_Json = new Dictionary<string, object>();
		string l_EncryptionKey = _localStorage.GetSharedKey();
		
		l_Json["User_Id"] = this._localStorage.GetUserId();
		l_Json["Booster_Id"] = productId;
		
		yield return this._rpc.Invoke(_url + "/booster/setBuy", this._localStorage.GetUserId() , l_EncryptionKey , l_Json, delegate(Dictionary<string, object> data)
		{
			onComplete(data);
		},
		delegate(JsonError error)
		{
			onError(error);
		}).BeginCoroutine();
	}
	
	/// <summary>
	/// Reads the coin total the same way as SendPurchaseInfo. Among the coin methods, only this one
	/// checks onError for null; onComplete is still called without a check.
	/// </summary>
	public virtual IEnumerator GetNumberOfCoins(OnGetNumberOfCoinsComplete onComplete, OnGetNumberOfCoinsError onError)
	{
	
		Dictionary<string, object> l_Json = new Dictionary<string, object>();
		string l_EncryptionKey = _localStorage.GetSharedKey();
		
		l_Json["User_Id"] = this._localStorage.GetUserId();
		
		// This inline path ends with a slash, unlike the API_ constants.
		yield return this._rpc.Invoke(_url + "/profile/getCoins/", this._localStorage.GetUserId() , l_EncryptionKey , l_Json, delegate(Dictionary<string, object> data)
		{
			Int32 l_Coins = Int32.Parse(data["Coins_Total"].ToString());
			Debug.Log("Coins del GetCoinsInfos: " + l_Coins);
			onComplete(l_Coins);
		
		
		},
		delegate(JsonError error)
		{
			Debug.LogError("Error: " + error.Error);
			if (onError != null)
			{
				onError(error);
			}
		}).BeginCoroutine();

	}


    // Account creation
    public virtual IEnumerator CreateAccount(string email, OnLogin onComplete, OnAccountCreationError onError)
    {
        // Starts a new account from scratch. It wipes local storage with DeleteAll(true), creates
        // a secret key on the client, registers it with the server, and stores the returned user
        // id together with that key.
        Debug.LogError("CreateAccount");
        this._localStorage.DeleteAll(true);
		int l_BlockSize = 256;
		
		//Fer l'encrypció
		string l_EncriptionKey = EncryptionHelper.SHA256String(EncryptionHelper.GenerateKey(32));
		// With l_BlockSize at 256, 256 / 8 = 32, so the first 32 characters of the hash string
		// become the secret. A hash string shorter than 32 characters makes Substring throw before
		// any request is sent.
		string l_SecretKey = l_EncriptionKey.Substring(0, l_BlockSize / 8);

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
		// The server receives the secret in this payload. The client stores it only after the
		// server answers with a user id.
		l_Json["secretkey"] = l_SecretKey;
        l_Json["lang"] = ToPhpLanguage(Localization.language);
        l_Json["timezone"] = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalSeconds;
		l_Json["deviceid"] = this.m_DeviceId;
        l_Json["platform"] = this.m_Platform;
		
        string l_Url = _url + API_CreateAccount;

        // Account creation is sent without stored credentials, because storage was just wiped.
        yield return this._rpc.Invoke(l_Url, null, null, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                // userid is required: a missing entry sends the handler to onError, and nothing is
                // written to storage.
                string l_UserId = data["userid"].ToString();
                string l_Username;
                try
                {
                    l_Username = (string)data["nickname"];
                }
                catch
                {
                    l_Username = null;
                }

                string l_AvatarUrl;
                try
                {
                    l_AvatarUrl = ((string)data["avatar"]).Replace("\\/", "/");
                }
                catch
                {
                    l_AvatarUrl = null;
                }

                // Fixed at -1, the same value the login paths use when the response has no team.
                int l_TeamId = -1;

                // All four values are written only after every field has been read, so the id and
                // the secret are stored together or not at all.
                this._localStorage.SetUserId(l_UserId);
                this._localStorage.SetSharedKey(l_SecretKey);	
                this._localStorage.SetUsername(l_Username);
                this._localStorage.SetAvatarUrl(l_AvatarUrl);

                if (onComplete != null)
                {
                    Debug.LogError("On comlete con isguest = true");
                    // A new account reports hasFacebook false, notifications on and guest true.
                    // The email argument is never sent; it is only passed back through onError.
                    onComplete(l_Username, l_AvatarUrl, l_TeamId, false, true, true);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(email, new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(email, error);
            }
        }).BeginCoroutine();
    }

    // Tag or group
    public IEnumerator DisconnectFromGroup(string group, OnDisconnectedFromGroup onComplete, OnDisconnectedFromGroupError onError)
    {
        // Leaves a tag group by sending the user id and tag name. On success the group name is
        // passed back, and the response body is not read.
        Debug.Log("DisconnectFromGroup");
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;
        l_Json["tag"] = group;

        string l_Url = _url + API_DisconnectFromGroup;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete(group);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(group, new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(group, error);
            }
        }).BeginCoroutine();
    }

    // Login
    public virtual IEnumerator Login(OnLogin onComplete, OnLoginError onError)
    {
        // Logs in again with the credentials already in local storage. A request is made only when
        // both the id and the key exist.
        Debug.LogError("Login simple");

        string l_UserId = _localStorage.GetUserId();
        Debug.LogError("El userID es " + l_UserId);

        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;
        l_Json["lang"] = ToPhpLanguage(Localization.language);
        l_Json["timezone"] = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalSeconds;
        l_Json["version"] = this.m_Version;
        l_Json["adds"] = this._localStorage.GetAddsSettings();
		l_Json["deviceid"] = this.m_DeviceId;
        l_Json["platform"] = this.m_Platform;
		int l_NumericUserId;
        // The stored id must parse as an Int32. "12345" passes, while an empty id, "abc" or a
        // number above 2147483647 takes the else branch.
        bool l_isNumeric = Int32.TryParse(l_UserId, out l_NumericUserId);

        // If any check fails, no request is made and onError receives UserInformationNotFound. The
        // coroutine then ends without yielding.
        if (!string.IsNullOrEmpty(l_UserId) && !string.IsNullOrEmpty(l_EncryptionKey) && l_isNumeric)
        {
            string l_Url = _url + API_Login;

            yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
            {
                try
                {
                    // Parsing and the username and avatar writes happen only inside this check. A
                    // call with a null onComplete therefore leaves storage untouched even when the
                    // request succeeds.
                    if (onComplete != null)
                    {

                        string l_Username;
                        try
                        {
                            l_Username = (string) data["nickname"];
                        }
                        catch
                        {
                            l_Username = null;
                        }

                        string l_AvatarUrl;
                        try
                        {
                            l_AvatarUrl = ((string) data["avatar"]).Replace("\\/", "/");
                        }
                        catch
                        {
                            l_AvatarUrl = null;
                        }

                        int l_TeamId;
                        try
                        {
                            l_TeamId = Int32.Parse(data["teamID"].ToString());
                        }
                        catch
                        {
                            l_TeamId = -1;
                        }


                        bool l_HasFacebook;
                        try
                        {
                            // Boolean.Parse accepts only true/false text, in any letter case.
                            // Numeric text such as "1" throws, and the result here is then false.
                            l_HasFacebook = Boolean.Parse(data["fb"].ToString());
                        }
                        catch
                        {
                            l_HasFacebook = false;
                        }

                        //new . Activem y desactivem les notificacions
                        bool l_EnableNotifications;
                        try
                        {
                            l_EnableNotifications = Int32.Parse(data["notifications"].ToString()) > 0;
                        }
                        catch
                        {
                            l_EnableNotifications = true;
                        }
                       
                        // The raw guest value is logged before parsing, or null when the key is
                        // absent.
                        Debug.LogError("Data: " +  (data.ContainsKey("guest") ? data["guest"] : null));
                        bool l_IsGuest;
                        try
                        {
                            // A positive integer marks the account as a guest. A missing, zero or
                            // unparseable value means it is not a guest.
                            l_IsGuest = Int32.Parse(data["guest"].ToString()) > 0;
                        }
                        catch
                        {
                            l_IsGuest = false;
                        }
                        Debug.LogError("Devuelvo un l_IsGuest: " + l_IsGuest);

                        this._localStorage.SetUsername(l_Username);
                        this._localStorage.SetAvatarUrl(l_AvatarUrl);

                        onComplete(l_Username, l_AvatarUrl, l_TeamId, l_HasFacebook, l_EnableNotifications, l_IsGuest);
                    }
                }
                catch (Exception exception)
                {
                    if (onError != null)
                    {
                        onError(new JsonError(JsonStatus.UnknownError,
                            l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                    }
                }
            },
                delegate(JsonError error)
                {
                    if (onError != null)
                    {
                        onError(error);
                    }
                }).BeginCoroutine();
        }
        else
        {
            if (onError != null)
            {
                Debug.LogError("User information not found.");
                onError(new JsonError(JsonStatus.UserInformationNotFound, "User information not found."));
            }
        }
    }

    /// <summary>
    /// Joins a tag group; the request and result are the same as DisconnectFromGroup except for the
    /// endpoint.
    /// </summary>
    public IEnumerator JoinToGroup(string group, OnJoinedToGroup onComplete, OnJoinedToGroupError onError)
    {
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;
        l_Json["tag"] = group;

        string l_Url = _url + API_JoinToGroup;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete(group);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(group, new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(group, error);
            }
        }).BeginCoroutine();
    }

    /// <summary>
    /// Logs in with an email and password. No user id or key is passed to Invoke; the server sends
    /// new ones, and they replace whatever was stored.
    /// </summary>
    public virtual IEnumerator Login(string email, string password, OnLogin onComplete, OnLoginError onError)
    {
        Debug.LogError("OTRO login");

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["email"] = email;
        l_Json["password"] = password;
        l_Json["lang"] = ToPhpLanguage(Localization.language);
        l_Json["timezone"] = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalSeconds;
        l_Json["version"] = this.m_Version;
        l_Json["adds"] = this._localStorage.GetAddsSettings();
		l_Json["deviceid"] = this.m_DeviceId;
        l_Json["platform"] = this.m_Platform;
		
	 	// The currently stored user id, which may be empty or null, is sent as "zombieid"
	 	// alongside the credentials.
	 	string l_ZombieID = this._localStorage.GetUserId();
		l_Json["zombieid"] = l_ZombieID;
        Debug.LogError("El zombieID es : " + l_ZombieID);

        string l_Url = _url + API_Login;

        yield return this._rpc.Invoke(l_Url, null, null, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {

                Debug.LogError("TRY");
                // The id and secret are stored first. The (string) cast requires secretkey to be a
                // string, so a missing or non-string value throws to onError after the stored user
                // id has already been replaced.
                this._localStorage.SetUserId(data["userid"].ToString());
                this._localStorage.SetSharedKey((string)data["secretkey"]);

                string l_Username;
                try
                {
                    l_Username = (string)data["nickname"];
                }
                catch
                {
                    l_Username = null;
                }

                string l_AvatarUrl;
                try
                {
                    l_AvatarUrl = ((string)data["avatar"]).Replace("\\/", "/");
                }
                catch
                {
                    l_AvatarUrl = null;
                }

                int l_TeamId;
                try
                {
                    l_TeamId = Int32.Parse(data["teamID"].ToString());
                }
                catch
                {
                    l_TeamId = -1;
                }

                bool l_HasFacebook;
                try
                {
                    l_HasFacebook = Boolean.Parse(data["fb"].ToString());
                }
                catch
                {
                    l_HasFacebook = false;
                }

                //new . Activem y desactivem les notificacions
                bool l_EnableNotifications;
                try
                {
                    l_EnableNotifications = Int32.Parse(data["notifications"].ToString()) > 0;
                }
                catch
                {
                    l_EnableNotifications = true;
                }

                bool l_IsGuest;
                try
                {
                    l_IsGuest = Int32.Parse(data["guest"].ToString()) > 0;
                }
                catch
                {
                    l_IsGuest = false;
                }

                Debug.LogError("OnComplete------------");
                // Unlike the stored-credential Login, this overload writes the username and avatar
                // even when onComplete is null.
                this._localStorage.SetUsername(l_Username);
                this._localStorage.SetAvatarUrl(l_AvatarUrl);

                if (onComplete != null)
                {
					onComplete(l_Username, l_AvatarUrl, l_TeamId, l_HasFacebook, l_EnableNotifications , l_IsGuest);

                }
            }
            catch (Exception exception)
            {
				Debug.LogError("Catch");
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
            delegate(JsonError error)
            {
                if (onError != null)
                {
                    onError(error);
                }
            }).BeginCoroutine();
    }

    /// <summary>
    /// Clears local storage with DeleteAll(false); CreateAccount uses DeleteAll(true). What each
    /// flag keeps is decided inside LocalStorage. ConnectWithFacebook also calls this and can be
    /// overridden through it.
    /// </summary>
    public virtual void LogOut()
    {
        this._localStorage.DeleteAll(false);
    }

    /// <summary>
    /// Drops the batch and rewinds the index, so the next retrieval downloads again.
    /// _correctAnswers is left in place until a later download succeeds and replaces it.
    /// </summary>
    public void ResetQuestionRepository()
    {
        this._nextQuestion = 0;
        this._questions = null;
    }

    /// <summary>
    /// Makes three requests one after another, each started from inside the previous one's success
    /// callback, and combines their results into a single callback. The first failure stops the
    /// chain and goes to onError.
    /// </summary>
    public IEnumerator GetAvailableGamesInformation(OnAvailableGamesInformationRetrieved onComplete, OnAvailableGamesInformationError onError)
    {
        // Set by whichever callback ends the chain, whether it succeeded or failed. The polling
        // loop at the end waits on it.
        bool done = false;

        // Only this first request is awaited by yield return. The other two run as coroutines
        // started from inside callbacks, so without the polling loop this method would finish
        // before they answered.
        yield return this.GetAvailableGames(delegate(int availableGames, bool transactionInProgress) {
            this.GetTimeToGame(delegate(int timeToNextGame) {
                // transactionInProgress comes from the available-games response and
                // transactionInProgress2 from the double-games response. They map to the refill
                // and double-games flags of the combined callback.
                this.GetDoubleGames(delegate(DoubleGamesStatus doubleGamesStatus, long doubleGamesDuration, bool transactionInProgress2) {
                done = true;
                    if (onComplete != null) {
                        onComplete(availableGames, timeToNextGame, doubleGamesStatus, doubleGamesDuration, transactionInProgress, transactionInProgress2);
                    }
                }, delegate(JsonError error) {
                    done = true;
                    if (onError != null) {
                        onError(error);
                    }
                }).BeginCoroutine();
            }, delegate(JsonError error) {
                done = true;
                if (onError != null) {
                    onError(error);
                }
            }).BeginCoroutine();
        }, delegate(JsonError error) {
            done = true;
            if (onError != null) {
                onError(error);
            }
        }).BeginCoroutine();

        // Waits one frame at a time until a callback in the chain has set done.
        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Sends the PostReason's integer value under "net", with the user id. On success onComplete
    /// runs, and the response body is not read.
    /// </summary>
    public IEnumerator SetPost(PostReason postReason, OnSettedPost onComplete, OnSettedPostError onError)
    {
        string l_UserId = this._localStorage.GetUserId();
        string l_EncryptionKey = this._localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;
        l_Json["net"] = (int)postReason;

        string l_Url = this._url + API_SetPost;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    // Refill
    public IEnumerator AddGames(int numGames, string receipt,  OnAddedGames onComplete, OnAddedGamesError onError)
    {
        // Adds games, either as a free grant or backed by a store receipt. The server answers with
        // the new game count and an optional transaction flag.
        string l_UserId = this._localStorage.GetUserId();
        string l_EncryptionKey = this._localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;
        l_Json["numvidas"] = numGames;
        // "compra" is 1 when a receipt is given and 0 when the receipt is null or empty. The
        // receipt itself is sent in both cases.
        l_Json["compra"] = (string.IsNullOrEmpty(receipt) ? 0 : 1);
        l_Json["receipt"] = receipt;
        // The GetStore code tells the server which store issued the receipt: 1, 2 or 3, or -1 or 0
        // for other builds.
        l_Json["store"] = this.GetStore();
        
        string l_Url = this._url + API_AddGames;
        Debug.LogError("Receipt:");
        Debug.LogError(receipt);
        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    object l_TransactionInProgressObject = null;
                    // numgames is required integer text; a missing or non-numeric value goes to
                    // onError.
                    int l_NumGames = Int32.Parse(data["numgames"].ToString());
					// transactionInProgress is optional. A missing or null value gives false, "0"
					// gives false and "1" gives true; non-integer text throws and goes to onError.
					bool l_TransactionInProgress = data.TryGetValue("transactionInProgress", out l_TransactionInProgressObject)
                        && l_TransactionInProgressObject != null && Int32.Parse(l_TransactionInProgressObject.ToString()) > 0;

                    onComplete(l_NumGames, l_TransactionInProgress);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

	/// <summary>
	/// Sends the user id and a Facebook id with the constant type 2, and reads back a wait time and
	/// the optional transaction flag.
	/// </summary>
	public IEnumerator CheckRepeatedPetitions(string facebookID, OnRepeatedPetitions onComplete, OnRepeatedPetitionsError onError) {
		string l_UserId = this._localStorage.GetUserId();
		string l_EncryptionKey = this._localStorage.GetSharedKey();

		Dictionary<string, object> l_Json = new Dictionary<string, object>();
		l_Json["userid"] = l_UserId;
		l_Json["facebookID"] = facebookID;
		//new type es para saber si es para setpost o para las vidas
		l_Json["type"] = 2;

		string l_Url = this._url + API_RepeatPetitions;
	
		yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
		{ 
			try
			{
				if (onComplete != null)
				{
					object l_TransactionInProgressObject = null;
					// time is required integer text. The transaction flag is parsed the same way
					// as in AddGames.
					int l_TimeToNext = Int32.Parse(data["time"].ToString());
					bool l_TransactionInProgress = data.TryGetValue("transactionInProgress", out l_TransactionInProgressObject)
						&& l_TransactionInProgressObject != null && Int32.Parse(l_TransactionInProgressObject.ToString()) > 0;
					onComplete(l_TimeToNext, l_TransactionInProgress);
				}
			}
			catch (Exception exception)
			{
				if (onError != null)
				{
					onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
				}
			}
		},
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
	}

    /// <summary>
    /// Sends the caller's user id with the receiver's and sender's Facebook ids. The response body
    /// is ignored.
    /// </summary>
    public IEnumerator ExchangeGamesBetweenUsers(string receiver_id, string sender_id, OnExchangedGamesBetweenUsers onComplete, OnExchangedGamesBetweenUsersError onError)
	{
		string l_UserId = this._localStorage.GetUserId();
		string l_EncryptionKey = this._localStorage.GetSharedKey();

		Dictionary<string, object> l_Json = new Dictionary<string, object>();
		l_Json["userid"] = l_UserId;
		l_Json["fbUseridReceiver"] = receiver_id;
		l_Json["fbUseridSender"] = sender_id;

		string l_Url = this._url + API_ExchangeGamesBetweenUsers;

		yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
		{
			try
			{
				if (onComplete != null)
				{
					onComplete();
				}
			}
			catch (Exception exception)
			{
				if (onError != null)
				{
					onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
				}
			}
		},
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
	}


    /// <summary>
    /// Sends the caller's own payload to "/welcome/favorsito" unchanged. The product is never sent;
    /// it is only passed back to onComplete together with the raw response.
    /// </summary>
    public IEnumerator PurchaseProduct(PurchasableProduct product, Dictionary<string, object> json, onPurchaseComplete onComplete, onPurchaseError onError)
    {
        Debug.Log("Backend::PurchaseProduct");

		string l_Url = this._url + "/welcome/favorsito";
		string l_EncryptionKey = this._localStorage.GetSharedKey();
		string l_UserId = this._localStorage.GetUserId();
		
		yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, json, delegate(Dictionary<string, object> data)
		{
			try
			{
                Debug.Log("Try");
				if (onComplete != null)
				{
                    onComplete(product, data);
				}
			}
			catch (Exception exception)
			{
				if (onError != null)
				{
					onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
				}
			}
		},
        delegate(JsonError error)
        {
			//desfade out bloqueo
		AutoFade.Instance.FadeIn().BeginCoroutine();
			// Before onError runs, an RPC failure starts the AutoFade fade-in coroutine.
			Debug.LogError("FAIL");
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    // Double games
    public IEnumerator DoubleGames(DoubleGamesPeriod period, string receipt, OnDoubledGames onComplete, OnDoubledGamesError onError)
    {
        string l_UserId = this._localStorage.GetUserId();
        string l_EncryptionKey = this._localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;
        // The period's integer value is sent under both "season" and "forever".
        l_Json["season"] = (int)period;
        l_Json["forever"] = (int)period;
        l_Json["receipt"] = receipt;
        l_Json["store"] = this.GetStore();

        string l_Url = this._url + API_DoubleGames;
        Debug.LogError("Receipt:");
        Debug.LogError(receipt);
        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    object l_TransactionInProgressObject = null;
                    // nummaxgames is required. The optional transaction flag is read the same way
                    // as in AddGames.
                    int l_NumMaxGames = Int32.Parse(data["nummaxgames"].ToString());
			        bool l_TransactionInProgress = data.TryGetValue("transactionInProgress", out l_TransactionInProgressObject)
                        && l_TransactionInProgressObject != null && Int32.Parse(l_TransactionInProgressObject.ToString()) > 0;
                    onComplete(l_NumMaxGames, l_TransactionInProgress);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    /// <summary>
    /// Uses the same period encoding as DoubleGames but sends no receipt or store code. The new
    /// maximum game count comes back as required integer text.
    /// </summary>
    public IEnumerator RefundDoubleGames(DoubleGamesPeriod period, OnDoubleGamesRefunded onComplete, OnDoubleGamesRefundError onError)
    {
        string l_UserId = this._localStorage.GetUserId();
        string l_EncryptionKey = this._localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;
        l_Json["season"] = (int)period;
        l_Json["forever"] = (int)period;

        string l_Url = this._url + API_DoubleGamesRefund;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    int l_NumMaxGames = Int32.Parse(data["nummaxgames"].ToString());
                    onComplete(l_NumMaxGames);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    // Reset games
    public IEnumerator ResetGames(OnResetGames onComplete, OnResetGamesError onError)
    {
        // Sends only the user id. On success onComplete runs, and the response body is ignored.
        string l_UserId = this._localStorage.GetUserId();
        string l_EncryptionKey = this._localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        string l_Url = this._url + API_ResetGames;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    // Match information
    public IEnumerator GetMatchInformation(OnMatchInformationRetrieved onComplete, OnMatchInformationError onError)
    {
        // Sends the user id and the client version, and passes back the parsed match information
        // together with a pending-results flag.
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;
        l_Json["version"] = this.m_Version;

		string l_Url = this._url + API_GetMatchInformation;
		
        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    bool l_PendingResults = false;
                    object l_PendingResultsObject;
                    // pendingScore is optional. An absent or null value gives false, "1" gives
                    // true, and non-integer text sends the whole response to onError.
                    if (data.TryGetValue("pendingScore", out l_PendingResultsObject))
                    {
                        if (l_PendingResultsObject != null)
                        {
                            l_PendingResults = Int32.Parse(l_PendingResultsObject.ToString()) > 0;
                        }
                    }
                    onComplete(MatchInformation.FromJson(data), l_PendingResults);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url
                        + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        }, delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    /// <summary>
    /// Sends the user id; ScorePredictionResult.FromJson builds the result, and any exception it
    /// throws becomes UnknownError.
    /// </summary>
    public IEnumerator GetPredictionResult(OnPredictionResultRetrieved onComplete, OnPredictionResultError onError)
    {
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        string l_Url = this._url + API_GetPredictionResult;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete(ScorePredictionResult.FromJson(data));
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url
                        + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        }, delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    // Bonus and achievements
    public IEnumerator GetBonusAndAchievements(OnBonusAndAchievementsRetrieved onComplete, OnBonusAndAchievementsError onError)
    {
        // Sends the user id; BonusAndAchievementsProgress.FromJson parses the whole response.
        string l_UserId = this._localStorage.GetUserId();
        string l_EncryptionKey = this._localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        string l_Url = this._url + API_RetrieveBonusAndAchievements;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete(BonusAndAchievementsProgress.FromJson(data));
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    // Ranking
    public IEnumerator GetRanking(string tokenFacebook, OnRanking onComplete, OnRankingError onError)
  	{
        // Sends the Facebook token, which may be null, along with the user id;
        // GeneralRanking.FromJson parses the response.
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();
         
        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;
        l_Json["fbtoken"] = tokenFacebook;

        string l_Url = _url + API_Ranking;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete(GeneralRanking.FromJson(data));
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                     onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    /// <summary>
    /// Sends the user id to the normalized ranking endpoint; RankingSummary.FromJson parses the
    /// response.
    /// </summary>
    public IEnumerator GetRankingSummary(OnRankingSummary onComplete, OnRankingSummaryError onError)
    {
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        string l_Url = _url + API_RankingSummary;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete(RankingSummary.FromJson(data));
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    /// <summary>
    /// Posts to API_RankingMain, not API_RankingSummaryDailyTop3, and parses the same
    /// RankingSummary shape as GetRankingSummary.
    /// </summary>
    public IEnumerator GetDailyTop3(OnRankingSummary onComplete, OnRankingSummaryError onError)
    {
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        string l_Url = _url + API_RankingMain;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    RankingSummary l_Summary = RankingSummary.FromJson(data);
                    // The global position is saved to local storage before the callback runs, and
                    // only when onComplete is non-null. A null GlobalRanking throws, which sends
                    // the result to onError.
                    _localStorage.SetPosition(l_Summary.GlobalRanking.CurrentPosition);
                    
                    onComplete(l_Summary);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    public IEnumerator GetUserInformation(OnUserInformationRetrieved onComplete, OnUserInformationError onError)
    {
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        string l_Url = _url + API_GetUserInformation;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    string l_AvatarUrl = null;
                    object l_AvatarUrlObject;
					// avatarUrl is optional: an absent or null value leaves the avatar null.
					if (data.TryGetValue("avatarUrl", out l_AvatarUrlObject))
                    {
                        if (l_AvatarUrlObject != null) {
							l_AvatarUrl = l_AvatarUrlObject.ToString();
                        }
                    }

					// username and email must be present. The three flags must each be true/false
					// text, because Boolean.Parse throws on "1" or "0" and the whole response then
					// goes to onError.
					string l_Username = data["username"].ToString();
					string l_Email = data["email"].ToString();
					bool l_HasPassword = Boolean.Parse(data["hasPassword"].ToString());
					bool l_HasFacebook = Boolean.Parse(data["hasFacebook"].ToString());
					bool l_NotificationsEnabled = Boolean.Parse(data["notificationsEnabled"].ToString());

					onComplete(l_Username, l_Email, l_AvatarUrl, l_HasPassword, l_HasFacebook, l_NotificationsEnabled);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    // Password reset
    public IEnumerator ResetPassword(string email, OnPasswordReset onComplete, OnPasswordResetError onError)
    {
        // The stored credentials are sent to Invoke even though the payload holds only the email,
        // so this works with whatever storage holds, including empty values.
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["email"] = email;

        string l_Url = _url + API_ResetPassword;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    onComplete(email);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(email, new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(email, error);
            }
        }).BeginCoroutine();
    }

    // Search group or tag
    public IEnumerator SearchGroup(string search, int firstResult, int maxResults, OnSearchGroup onComplete, OnSearchGroupError onError)
    {
        // Searches tags by name and returns at most maxResults entries. If no returned tag exactly
        // matches the search text, the search text itself is put first with 0 members.
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        // The paging window goes to the server as "ini" and "end". The list is also cut to
        // maxResults on the client after the search text may have been inserted.
        l_Json["ini"] = firstResult;
        l_Json["end"] = maxResults;
        l_Json["tagName"] = search;

        string l_Url = _url + API_SearchGroup;
        
        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    List<GroupRankingDescription> l_Groups = new List<GroupRankingDescription>();

                    // tags must be a List<object>. A missing key or another type throws, and the
                    // result goes to onError.
                    List<object> l_Tags = (List<object>)data["tags"];

                    bool l_SearchResultIsNew = false;

                    if (data != null)
                    {
                        foreach (object l_Tag in l_Tags)
                        {
                            Dictionary<string, object> l_TagData = l_Tag as Dictionary<string, object>;

                            // Entries that are not dictionaries are skipped. A dictionary without
                            // "tag" or an integer "numusers" throws and goes to onError.
                            if (l_TagData != null)
                            {
                                string l_GroupName = l_TagData["tag"].ToString();
                                int l_GroupMembers = Int32.Parse(l_TagData["numusers"].ToString());

                                l_Groups.Add(new GroupRankingDescription(l_GroupName, l_GroupMembers));

                                // This is an exact, case-sensitive comparison, so "Friends" does
                                // not match "friends".
                                if (string.Equals(l_GroupName, search))
                                {
                                    l_SearchResultIsNew = true;
                                }
                            }
                        }
                    }

                    if (!l_SearchResultIsNew)
                    {
                        // For example, searching "abc" that returns "abcd" (5) and "abce" (3)
                        // gives the list "abc" (0), "abcd", "abce".
                        l_Groups.Insert(0, new GroupRankingDescription(search, 0));
                    }

                    // Cuts entries from the end down to maxResults. The example above with
                    // maxResults 2 drops "abce", and maxResults 0 empties the list.
                    for (int i = l_Groups.Count - 1; i >= maxResults; --i)
                    {
                        l_Groups.RemoveAt(i);
                    }

                    onComplete(search, new ReadOnlyCollection<GroupRankingDescription>(l_Groups));
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(search, new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(search, error);
            }
        }).BeginCoroutine();
    }

    // Send connection information to backend
    public virtual IEnumerator SendConnectionInformation(OnConnectionInformationSent onComplete, OnConnectionInformationError onError)
    {
        // Sends only the user id. onComplete runs on any successful response, and the body is not
        // read.
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        string l_Url = _url + API_SendConnectionInformation;

        yield return this._rpc.Invoke(l_Url,
            l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
            {
                try
                {
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                }
                catch (Exception exception)
                {
                    if (onError != null)
                    {
                        onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n"
                            + exception.StackTrace));
                    }
                }
            }, delegate(JsonError error)
            {
                if (onError != null)
                {
                    onError(error);
                }
            }).BeginCoroutine();
    }

    // Send score information to backend
    public virtual IEnumerator SendScore(QuizScore score, OnScoreSent onComplete, OnScoreError onError)
    {
        // The payload comes entirely from QuizScore.ToJson. The score object is passed back to
        // both callbacks so the caller can tell which submission finished.
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        string l_Url = _url + API_SendScore;

        yield return this._rpc.Invoke(l_Url,
            l_UserId, l_EncryptionKey, QuizScore.ToJson(score), delegate(Dictionary<string, object> data)
            {
                try
                {
                    if (onComplete != null)
                    {
                        onComplete(score, QuizScoreResponse.FromJson(data));
                    }
                }
                catch (Exception exception)
                {
                    if (onError != null)
                    {
                        onError(score, new JsonError(JsonStatus.UnknownError, _url + API_SendScore + "\n\n"
                            + exception.Message + "\n" + exception.StackTrace));
                    }
                }
            }, delegate(JsonError error)
            {
                if (onError != null)
                {
                    onError(score, error);
                }
            }).BeginCoroutine();
    }

    // Send score prediction information to backend
    public virtual IEnumerator SendScorePrediction(ScorePrediction prediction, OnScorePredictionSent onComplete, OnScorePredictionError onError)
    {
        // The payload comes from ScorePrediction.ToJson, and the response body is ignored. The
        // prediction is passed back so the caller can match the result to it.
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        string l_Url = _url + API_SendScorePrediction;

        yield return this._rpc.Invoke(l_Url,
            l_UserId, l_EncryptionKey, ScorePrediction.ToJson(prediction), delegate(Dictionary<string, object> data)
            {
                try
                {
                    if (onComplete != null)
                    {
                        onComplete(prediction);
                    }
                }
                catch (Exception exception)
                {
                    if (onError != null)
                    {
                        onError(prediction, new JsonError(JsonStatus.UnknownError, _url + API_SendScorePrediction + "\n\n"
                            + exception.Message + "\n" + exception.StackTrace));
                    }
                }
            }, delegate(JsonError error)
            {
                if (onError != null)
                {
                    onError(prediction, error);
                }
            }).BeginCoroutine();
    }


    /// <summary>
    /// Links the current account either to an email and password or to a Facebook token. On success
    /// onComplete gets whether the link was a Facebook one and whether the account was already
    /// linked.
    /// </summary>
    public IEnumerator LinkAccout(string oAuth, string email, string password, OnLinkAccount onComplete, OnLinkAccountError onError)
    {
        string l_UserId = this._localStorage.GetUserId();
        string l_EncryptionKey = this._localStorage.GetSharedKey();
    
        Dictionary<string, object> l_Json = new Dictionary<string, object>();

        l_Json["version"] = this.m_Version;

        // The branch is chosen by comparing with string.Empty, so a null email takes the email
        // branch.
        if (email != string.Empty)
        {
            l_Json["email"] = email;

            // In the email branch, the username sent comes from local storage, not from the
            // caller.
            l_Json["username"] = this._localStorage.GetUsername();
            l_Json["password"] = password;
        }
        else
        {
            l_Json["fbtoken"] = oAuth;
        }
        l_Json["adds"] = this._localStorage.GetAddsSettings();

        string l_Url = this._url + API_SetFacebookAccount;

        Debug.LogError("Invoke del LinkAccount");
        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                // When the response has "is_already", onComplete(true, true) is called without a
                // null check and without updating storage, whichever branch was taken.
                if (data.ContainsKey("is_already"))
                {
                    string l_IsAlready = data["is_already"].ToString();
                    Debug.LogError("Ya estaba el facebook " + l_IsAlready);
                    onComplete(true, true);
                }
                else
                {
                    // username and email are required here, and the username is stored before
                    // onComplete is checked.
                    string l_Username = data["username"].ToString();
                    string l_Email = data["email"].ToString();

                    this._localStorage.SetUsername(l_Username);

                    if (onComplete != null)
                    {
                        bool isFb = false;
                        // A non-empty oAuth, null included, marks the link as Facebook. avatarUrl
                        // is then required and is written to local storage.
                        if (oAuth != string.Empty)
                        {
                            string l_AvatarUrl = data["avatarUrl"].ToString();
                            this._localStorage.SetAvatarUrl(l_AvatarUrl);
                            this._localStorage.SetAvatarUrl(l_AvatarUrl); 
                            isFb = true;
                        }
                        onComplete(isFb , false);
                    }
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
            delegate(JsonError error)
            {
                if (onError != null)
                {
                    onError(error);
                }
            }).BeginCoroutine();

    }

    /// <summary>
    /// Posts the Facebook token with the device id and platform to the same endpoint as LinkAccout.
    /// Only an optional username is read back.
    /// </summary>
    public IEnumerator SetFacebookAccount(string oAuth, OnFacebookAccountSet onComplete, OnFacebookAccountError onError)
    {
        Debug.LogError("SetFacebookAccount");
        string l_UserId = this._localStorage.GetUserId();
        string l_EncryptionKey = this._localStorage.GetSharedKey();
        
        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["fbtoken"] = oAuth;
		l_Json["deviceid"] = this.m_DeviceId;
        l_Json["platform"] = this.m_Platform;
        
        string l_Url = this._url + API_SetFacebookAccount;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    string l_Username = string.Empty;
                    // username is optional and stays empty when absent. The email and avatar
                    // passed to onComplete are always empty strings.
                    if (data.ContainsKey("username"))
                    {
                        l_Username = data["username"].ToString();
                    }
                    string l_Email = string.Empty;

                    this._localStorage.SetUsername(l_Username);

                    onComplete(oAuth, l_Username, l_Email, string.Empty);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(oAuth, new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(oAuth, error);
            }
        }).BeginCoroutine();
    }

    // Team customization
    public IEnumerator UpdateTeam(int teamId, OnTeamUpdated onComplete, OnTeamError onError, string username = "")
    {
        // Changes the team, and optionally the username. The team id is passed back to both
        // callbacks.
        Debug.LogError("Username: " + username);
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
		l_Json["teamID"] = teamId;
        // The username is sent only when it is not empty, so the default "" leaves it out, while a
        // null username is sent as null.
        if (username != string.Empty)
        {
            l_Json["username"] = username;
        }

        string l_Url = _url + API_UpdateTeam;

        yield return this._rpc.Invoke(l_Url,
            l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
            {
                try
                {
                    if (onComplete != null)
                    {
                        onComplete(teamId);
                    }
                }
                catch (Exception exception)
                {
                    if (onError != null)
                    {
                        onError(teamId, new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                    }
                }
            }, delegate(JsonError error)
            {
                if (onError != null)
                {
                    onError(teamId, error);
                }
            }).BeginCoroutine();
    }

    // Retrieve next question
    public virtual IEnumerator RetrieveNextQuestion(NextQuestionCallback callback)
    {
        // With a null callback nothing happens at all, and no download is started.
        if (callback != null)
        {
			if (this._questions != null)
			{
				// When a batch is cached, the callback runs at once, without yielding.
				callback(this.RetrieveNextQuestion());
			}
			else
			{
				// With no batch, the questions are downloaded first, and the callback then
				// receives the first question of the new batch.
				yield return this.DownloadQuestions(delegate()
				{
					callback(this.RetrieveNextQuestion());
				},
				delegate(JsonError error)
				{
					// A failed download gives the callback null, the same value it gets when the
					// batch is used up.
					callback(null);
				}).BeginCoroutine();
			}
		}
    }

	/// <summary>
	/// Reports how many questions the current batch holds, downloading a batch first if none is
	/// cached.
	/// </summary>
	public IEnumerator RetrieveNumberOfQuestions(NumberOfQuestionsCallback onComplete, NumberOfQuestionsError onError)
	{
        Debug.LogError("retrieve number of questions");
        if (this._questions != null)
		{
            Debug.LogError("this._questions != null");
            Debug.LogError("this._questions number " + this._questions.Count); 
            if (onComplete != null)
			{
				onComplete(this._questions.Count);
			}
		}
		else
		{
			yield return this.DownloadQuestions(delegate()
			{
				// _questions is checked again after the download; a null batch is reported as
				// UnknownError instead of a count.
				if (this._questions != null)
				{
					if (onComplete != null)
					{
						onComplete(this._questions.Count);
					}
				}
				else
				{
					if (onError != null)
					{
						onError(new JsonError(JsonStatus.UnknownError, "The client couldn't retrieve the questions from the repository."));
					}
				}
			},
			delegate(JsonError error)
			{
				if (onError != null)
				{
					onError(error);
				}
			}).BeginCoroutine();
		}
	}

	/// <summary>
	/// Looks up the correct answer for a question handed out from the current batch. The lookup
	/// needs _questions to be non-null.
	/// </summary>
	public IEnumerator RetrieveCorrectAnswer(IQuizQuestion question, CorrectAnswerCallback callback)
	{
		if (callback != null && question != null)
		{
			// IndexOf searches the current batch. A question from an earlier batch, or one built
			// elsewhere, gives -1 and no callback.
			int index = this._questions.IndexOf(question);
			if (index >= 0)
			{
				callback(question, this._correctAnswers[index]);
			}
			// The iterator ends on its first step, so the callback, when it runs, runs during the
			// first MoveNext.
			yield break;
		}
	}

    // Download questions
    protected virtual IEnumerator DownloadQuestions(OnQuestionsDownloaded onComplete, OnQuestionsDownloadError onError)
    {
        // Replaces the cached batch with a fresh download. On any failure both lists are set to
        // null, so the retrieval methods try again next time.
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        yield return this._rpc.Invoke(_url + API_GetQuestions, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                // Expected shape: data["questions"] is an object holding a "questions" list and an
                // "IDGame" value.
                Dictionary<string, object> l_RootJson = (Dictionary<string, object>)data[RootJsonProperty];
                List<object> l_QuestionsJson = (List<object>)l_RootJson[QuestionsJsonProperty];

                this._questions = new List<IQuizQuestion>();
                this._correctAnswers = new List<int>();

				// The lists are created before the loop, so an empty list from the server leaves a
				// valid, empty batch and not null.
				for (int i = 0; i < l_QuestionsJson.Count; i++)
                {
                    Dictionary<string, object> l_QuestionJson = (Dictionary<string, object>)l_QuestionsJson[i];
					// The (int)(long) unboxing requires the value to be boxed as a long. A boxed
					// int or a string throws InvalidCastException, and the whole batch is dropped
					// in the catch.
					this.QuizId = (int) (long) l_RootJson[QuizIdJsonProperty];

                    IQuizQuestion l_Question = QuizQuestion.FromJson(l_QuestionJson);

					// The first answer, in the order the server sends it, is taken as the correct
					// one, and its text is saved before shuffling.
					string l_CorrectAnswerValue = l_Question.Answers[0];
					// The question is rebuilt with the same id, text, time, type and subtype, but
					// with its answers shuffled by _random.
					l_Question = new QuizQuestion(l_Question.Id, l_Question.Question, 
                        l_Question.Answers.Randomize(this._random), l_Question.TimeToAnswer, l_Question.TypeId, l_Question.SubtypeId);

                    this._questions.Add(l_Question);
                    // The correct answer is found again by text. For example, "Paris", "Rome",
                    // "Oslo" shuffled to "Oslo", "Paris", "Rome" records 1. If two answers have
                    // the same text, IndexOf returns the first one.
                    this._correctAnswers.Add(l_Question.Answers.IndexOf(l_CorrectAnswerValue));
                }

                if (onComplete != null)
                {
                    onComplete();
                }
            }
            catch (Exception exception)
            {
                // A batch that was only partly built is discarded here, so the retrieval methods
                // never see an incomplete list.
                this._questions = null;
                this._correctAnswers = null;

                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, exception.Message + "\n" + exception.StackTrace));
                }
            }
        }, delegate(JsonError error)
        {
            // An RPC failure clears both lists in the same way as a parse failure.
            this._questions = null;
            this._correctAnswers = null;

            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    // Get available games
    protected IEnumerator GetAvailableGames(OnAvailableGamesRetrieved onComplete, OnAvailableGamesError onError)
    {
        // Note the key "numGames" with a capital G, while the AddGames response uses "numgames".
        // The transaction flag is optional and parsed as in AddGames.
        string l_UserId = _localStorage.GetUserId();
        string l_EncryptionKey = _localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        string l_Url = _url + API_GetAvailableGames;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey,
            l_Json, delegate (Dictionary<string, object> data)
            {
                try
                {
                    if (onComplete != null)
                    {
                        object l_TransactionInProgressObject;
                        int l_NumGames = Int32.Parse(data["numGames"].ToString());
                        bool l_TransactionInProgress = data.TryGetValue("transactionInProgress", out l_TransactionInProgressObject)
                            && l_TransactionInProgressObject != null && Int32.Parse(l_TransactionInProgressObject.ToString()) > 0;

                        onComplete(l_NumGames, l_TransactionInProgress);
                    }
                }
                catch (Exception exception)
                {
                    if (onError != null)
                    {
                        onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                    }
                }
            }, delegate(JsonError error)
            {
                if (onError != null)
                {
                    onError(error);
                }
            }).BeginCoroutine();
    }

    // Get double games
    protected IEnumerator GetDoubleGames(OnGotDoubleGames onComplete, OnGotDoubleGamesError onError)
    {
        string l_UserId = this._localStorage.GetUserId();
        string l_EncryptionKey = this._localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        string l_Url = this._url + API_GetDoubleGames;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    object l_GenericObject;
                    // Both fields default to -1 when absent or null. The status is cast to the
                    // enum even when no member has that value; for example, "state" "2" and "time"
                    // "3600" give (DoubleGamesStatus)2 and 3600.
                    int l_DoubleGamesStatus = -1;
                    long l_DoubleGamesDuration = -1;
                    bool l_TransactionInProgress = false;

                    if (data.TryGetValue("state", out l_GenericObject) && l_GenericObject != null)
                    {
                        l_DoubleGamesStatus = Int32.Parse(l_GenericObject.ToString());
                    }

                    if (data.TryGetValue("time", out l_GenericObject) && l_GenericObject != null)
                    {
                        l_DoubleGamesDuration = Int64.Parse(l_GenericObject.ToString());
                    }

                    l_TransactionInProgress = data.TryGetValue("transactionInProgress", out l_GenericObject) && l_GenericObject != null
						&& Int32.Parse(l_GenericObject.ToString()) > 0;

                    onComplete((DoubleGamesStatus)l_DoubleGamesStatus, l_DoubleGamesDuration, l_TransactionInProgress);
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    /// <summary>
    /// Android gives 1, iPhone 2 and WP8 3. Any other platform gives -1, or 0 when it is a web
    /// player.
    /// </summary>
    protected int GetStore()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return 1;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return 2;
        }
        else if (Application.platform == RuntimePlatform.WP8Player)
        {
            return 3;
        }
        else if (!Application.isWebPlayer)
        {
            return -1;
        }

        return 0;
    }

    // Get time to game
    protected IEnumerator GetTimeToGame(OnGotTimeToGame onComplete, OnGotTimeToGameError onError)
    {
        // Reads the wait until the next game from "time", which must be integer text; a missing or
        // non-numeric value goes to onError.
        Debug.Log("GetTimeToGame");

        string l_UserId = this._localStorage.GetUserId();
        string l_EncryptionKey = this._localStorage.GetSharedKey();

        Dictionary<string, object> l_Json = new Dictionary<string, object>();
        l_Json["userid"] = l_UserId;

        string l_Url = this._url + API_GetTimeToGame;

        yield return this._rpc.Invoke(l_Url, l_UserId, l_EncryptionKey, l_Json, delegate(Dictionary<string, object> data)
        {
            try
            {
                if (onComplete != null)
                {
                    Debug.Log("TimeToGame " + data["time"].ToString());
                    onComplete(Int32.Parse(data["time"].ToString()));
                }
            }
            catch (Exception exception)
            {
                if (onError != null)
                {
                    onError(new JsonError(JsonStatus.UnknownError, l_Url + "\n\n" + exception.Message + "\n" + exception.StackTrace));
                }
            }
        },
        delegate(JsonError error)
        {
            if (onError != null)
            {
                onError(error);
            }
        }).BeginCoroutine();
    }

    /// <summary>
    /// Returns the question at _nextQuestion and then moves the index on. With 10 questions, calls
    /// 1 to 10 return them in order and the 11th returns null, as does any call when no batch is
    /// loaded.
    /// </summary>
    protected virtual IQuizQuestion RetrieveNextQuestion()
    {
        if (this._questions != null)
        {
			if (this._nextQuestion < this._questions.Count)
			{
				var l_Question = this._questions[this._nextQuestion];
				 ++this._nextQuestion;
				return l_Question;
			}
			else
			{
				return null;
			}
        }
        else
        {
			return null;
        }
    }

    /// <summary>
    /// Converts a culture name to the language_REGION form the server receives. "en-us" gives
    /// "en_US"; "en", "zh-Hant-TW", null and "" all give null, because only a name with exactly two
    /// parts is converted.
    /// </summary>
    protected string ToPhpLanguage(string cultureName)
    {
        if (!string.IsNullOrEmpty(cultureName))
        {
            string[] parts = cultureName.Split('-');
            if (parts.Length == 2)
            {
                return string.Format("{0}_{1}", parts[0].ToLower(), parts[1].ToUpper());
            }
        }
        return null;
    }

}
