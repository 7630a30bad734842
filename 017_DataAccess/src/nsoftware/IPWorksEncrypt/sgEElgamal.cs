namespace nsoftware.IPWorksEncrypt {



}
