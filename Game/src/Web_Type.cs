/*
 * Defines enumerations with explicit integer values for the web service being called, the result
 * of a call and the main page tabs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public enum Web_MSG {

	LoginService = 0,
	RegisterService = 1,
	GetHallListService = 2,
	CanJoinService = 3,
	CreateRoom = 4,
	GetUserInfoService =5,
	QuickJoin = 6,
	UpdatePasswordService = 7,
	UpdatePasswordWithPhone = 8,
	UpdateUserinfo = 9,
	BindPhoneServiceRequest = 10,
}

public enum WebResult{
	NetError = 0,
	Success = 1,
	Failed = 2,
	ServerError = 3,
	UnKnownError = 4
}
public enum Page{

	main = 0,
	social = 1,
	rank = 2,
	store = 3,
	personal = 4,
}
